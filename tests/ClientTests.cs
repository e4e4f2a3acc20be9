/*
 * Runs the client's own model classes against the service that the shared "Service" collection
 * fixture hosts, so these tests and ServiceTests use one database and one host. Each test builds a
 * client object and calls its Create, Read, Update, Delete or workflow method. It then reads the
 * result back through a fresh object or a raw search command to see what the service stored.
 * Return codes differ by class: Read on the key list, product and typist clients returns 1 on
 * success, while the other clients return 0. A read of a deleted or unknown record still succeeds
 * and leaves the key fields null. The CLI tests use only CliModel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using EprdEditServiceContracts;
using EprdEditServiceContracts.CommandModels;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SolveVex.Helper;
using SolveVex.Models.Bralador.EprdCases;
using SolveVex.Models.Bralador.EprdDisclosures;
using SolveVex.Models.Bralador.EprdRevocations;
using SolveVex.Models.Shared;
using xprocs;
using Xunit;
using static EprdEdit.Tests.ServiceTests;

namespace EprdEdit.Tests
{
  /// <summary>
  /// Die Jobs des Clients durch seinen eigenen Code (GAPS.md L, "Runs here"): CliModel, die *ModelClient-Klassen und
  /// EprdEditServiceHelper (Endpunkt aus EprdEditServiceEndpoint) gegen den echten Service der Fixture.
  /// </summary>
  [Collection("Service")]
  public class ClientTests
  {
    /// <summary>
    /// All tests in the collection share this fixture, so a test that closes its host or a listener
    /// must restore it for the tests that follow.
    /// </summary>
    private readonly ServiceFixture F;

    public ClientTests(ServiceFixture fixture) {
      F = fixture;
    }

    /// <summary>Kommando wie die View-Models es senden: über EprdEditServiceHelper, Status 0 erwartet</summary>
    private static T Cmd<T>(string name, object param) {
      // Serializes the parameter to JSON and sends it through the client's own helper, so
      // transport and error handling are the same as for the model clients.
      var res = EprdEditServiceHelper.ExecuteCommand(new JsonCommand(name, 1) {Param = JsonConvert.SerializeObject(param)});
      // On failure the message shows the command name with the service's Message and Details, so
      // the reason for a refusal is visible.
      Assert.True(res.Status == 0, name + ": " + res.Message + " / " + res.Details);
      // A missing Param is deserialized from the literal null, which gives default(T): null for a
      // class, false for bool.
      return JsonConvert.DeserializeObject<T>(res.Param ?? "null");
    }

    /// <summary>
    /// Searches with one filter for page 1 with up to 50 rows. Single throws unless exactly one row
    /// matched, so the search value must be unique to this test.
    /// </summary>
    private static JObject Row(string cmd, string field, string value) =>
      Cmd<SearchResultModel<JObject>>(cmd, new SearchModel {SearchField1 = field, SearchValue1 = value, MaxRowsPerPage = 50, SelectPage = 1}).Rows.Single();

    /// <summary>
    /// Fails only when Read returns non-zero; an unknown id still passes, which is how the delete
    /// checks find removal through null fields.
    /// </summary>
    private static EprdCaseModelClient ReadCase(string id) {
      var c = new EprdCaseModelClient {Id = id};
      Assert.Equal(0, c.Read());
      return c;
    }

    /// <summary>
    /// Stores the full sample case from NewCase with the admin as typist unless another typist id
    /// is given; the assertion prints the client's error details on failure.
    /// </summary>
    private EprdCaseModelClient CreateCase(string kis, int state = 1, string typist = null) {
      var c = NewCase<EprdCaseModelClient>(typist ?? F.AdminId, kis, state);
      Assert.True(c.Create() == 0, c.LastErrorMessageDetails);
      return c;
    }

    [Fact]
    public void Cli_GoodParameters_DecimalCut() {
      // The instance is read only after InitFromCliArgs has loaded the values and Validate has
      // run.
      var cli = CliModel.Instance;
      // The values from the second argument (ort=Zweites) and from the later nachname=a=b do not
      // replace earlier ones. The empty segment from && and the key unbekannt do not make
      // validation fail, and the quotes around Dr. and Erika are removed.
      cli.InitFromCliArgs(new[] {
        "benutzer=admin&pwd=admin123&&KhIntKennz=K4711&aufndatum=01.03.2025&kkpat=109519005&vnrpat=A123456789&gebdatumpat=17.05.1950" +
        "&geschlecht=W&ewreg=1&ewspei=0&ewfrueh=1&ewkhaw=0&koerpergroesse=175,5&koerpergewicht=82.4&titel=\"Dr.\"&vorname=\"Erika\"" +
        "&nachname=Muster&strasse=Hauptstr. 1&plz=12345&ort=Musterstadt&nachname=a=b&unbekannt=1", "ort=Zweites"
      });
      Assert.True(cli.Validate());
      // Height 175,5 and weight 82.4 come back as 175 and 82, so the decimal part is cut for both
      // comma and dot, not rounded.
      Assert.Equal(new[] {"admin", "admin123", "K4711", "175", "82", "Dr.", "Erika", "Muster", "W", "Musterstadt"},
                   new[] {cli.Benutzer, cli.Pwd, cli.KhIntKennz, cli.KoerperGroesse, cli.KoerperGewicht, cli.Titel, cli.Vorname, cli.Nachname, cli.Geschlecht, cli.Ort});
      // After success LastError is the empty string rather than null.
      Assert.Equal("", cli.LastError);
      Assert.False(cli.HasParamError);
    }

    /// <summary>
    /// Each row gives a key and a bad value; times repeats the value to one character past the
    /// allowed length, e.g. "k" 21 times gives a 21-character KhIntKennz, "n" 151 times a
    /// 151-character Nachname.
    /// </summary>
    [Theory]
    [InlineData("aufndatum", "31.02.2025")]
    [InlineData("khintkennz", "k", 21)]
    [InlineData("kkpat", "1234")]
    [InlineData("vnrpat", "1", 16)]
    [InlineData("koerpergroesse", "1800")]
    [InlineData("koerpergewicht", "8o,5")]
    [InlineData("gebdatumpat", "1950-05-17")]
    [InlineData("geschlecht", "d")]
    [InlineData("ewreg", "2")]
    [InlineData("ewspei", "ja")]
    [InlineData("ewfrueh", "-")]
    [InlineData("ewkhaw", "11")]
    [InlineData("benutzer", "u", 21)]
    [InlineData("pwd", "p", 21)]
    [InlineData("titel", "t", 101)]
    [InlineData("vorname", "v", 101)]
    [InlineData("nachname", "n", 151)]
    [InlineData("strasse", "s", 151)]
    [InlineData("plz", "1", 11)]
    [InlineData("ort", "o", 151)]
    public void Cli_RejectionRule(string key, string bad, int times = 1) {
      var cli = CliModel.Instance;
      // Only the one offending parameter is passed, so the error text can name exactly that key.
      cli.InitFromCliArgs(new[] {key + "=" + string.Concat(Enumerable.Repeat(bad, times))});
      Assert.False(cli.Validate());
      Assert.True(cli.HasParamError);
      // The message is compared exactly, including the quoted lower-case key and the trailing line
      // break.
      Assert.Equal("Unzulässige Angabe für den Startparameter '" + key + "'." + Environment.NewLine, cli.LastError);
      // The key must equal a public instance property name apart from case, otherwise GetProperty
      // returns null and GetValue throws; the rejected value must not have been stored.
      Assert.Null(typeof(CliModel).GetProperty(key, BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.Instance).GetValue(cli));
    }

    [Fact]
    public void Keys_AllAndOneTable() {
      // Without a filter Read loads every key table and returns 1; the client is then used as a
      // dictionary from table name to entries.
      var all = new KeyListModelClient();
      Assert.Equal(1, all.Read());
      foreach (var name in new[] {"Geschlecht", "Gelenk", "Seite", "EingriffArt", "ASA", "JNU", "ArtikelTyp", "Hersteller", "Einheit"}) {
        Assert.True(all.ContainsKey(name), name);
      }
      // KeyNameFilter limits the result to the named table, so Keys holds only Seite.
      var seite = new KeyListModelClient {KeyNameFilter = "Seite"};
      Assert.Equal(1, seite.Read());
      Assert.Equal(new[] {"Seite"}, seite.Keys.ToArray());
      // The entries keep the order in which the service returns them; the first two codes must be
      // 1 and 2.
      Assert.Equal(new[] {"1", "2"}, seite["Seite"].Keys.Take(2).ToArray());
    }

    [Fact]
    public void Case_CreateReadUpdateDelete_AndKisLookup() {
      // U adds eight random hex characters, so the KIS number is unique in the shared database.
      var kis = U("K");
      var c = CreateCase(kis);
      var read = ReadCase(c.Id);
      // Comparing the JSON of both surgery lists checks every surgery and article field in one
      // step, including the decimal amount.
      Assert.Equal(JsonConvert.SerializeObject(c.Surgeries), JsonConvert.SerializeObject(read.Surgeries));
      Assert.Equal(new object[] {kis, "109519005", "Muster", 1, 170}, new object[] {read.KISCaseNr, read.InsuranceInstitutionNr, read.Name, read.AssentStat, read.Height});
      var byKis = new EprdCaseModelClient();
      // The lookup by KIS number fills Id on the empty client and returns 0.
      Assert.Equal(0, byKis.ReadForKisCaseNr(kis));
      Assert.Equal(c.Id, byKis.Id);
      // An unknown KIS number is not an error: the call still returns 0 and leaves KISCaseNr null.
      Assert.Equal(0, byKis.ReadForKisCaseNr(U("N")));
      Assert.Null(byKis.KISCaseNr);

      read.Name = "Geändert";
      read.State = 2;
      // Clearing the articles and changing the comment checks that Update rewrites the surgery and
      // its article list, not only the case row.
      read.Surgeries[0].Articles.Clear();
      read.Surgeries[0].Comment = "neu";
      Assert.Equal(0, read.Update());
      var again = ReadCase(c.Id);
      Assert.Equal(new object[] {"Geändert", 2, "neu", 0}, new object[] {again.Name, again.State, again.Surgeries.Single().Comment, again.Surgeries[0].Articles.Count});
      // The update sets ChangeTS, which must lie within one minute of the local clock in either
      // direction.
      Assert.InRange((DateTime.Now - again.ChangeTS.Value).TotalMinutes, -1, 1);

      Assert.Equal(0, again.Delete());
      // After Delete the read still returns 0; a null KISCaseNr shows the record is gone.
      Assert.Null(ReadCase(c.Id).KISCaseNr);
    }

    [Fact]
    public void Case_PlausiCheck_WarningsAndErrors() {
      // Built but never stored: the plausibility check runs on the unsaved client.
      var c = NewCase<EprdCaseModelClient>(F.AdminId, U("P"));
      c.Surgeries[0].SurgeryDate = DateTime.Today.AddYears(-3);
      // Surgery three years back and entry one day before it: this gives input valid with exactly
      // one warning, keyed 1.
      c.EntryDate = DateTime.Today.AddYears(-3).AddDays(-1);
      var res = c.DoPlausiCheck();
      Assert.Equal((int)PlausiCheckResState.InputValid, res.ResultState);
      Assert.Equal("1", res.Warnings.Single().Key);

      // A two-digit institution number makes the check return -1 with error details naming the
      // field.
      c.InsuranceInstitutionNr = "12";
      Assert.Equal(-1, c.DoPlausiCheck().ResultState);
      Assert.Contains("Institutionskennzeichen", c.LastErrorMessageDetails);
    }

    [Fact]
    public void Case_LockThenBackToWork() {
      var c = CreateCase(U("L"));
      // Lock needs only the Id, so a fresh client holding just that id is used.
      Assert.Equal(0, new EprdCaseModelClient {Id = c.Id}.Lock());
      var locked = ReadCase(c.Id);
      // A locked case reads back with state 8, the state the locked search in ServiceTests
      // expects.
      Assert.Equal(8, locked.State);
      locked.State = 2; // EprdCasesVM.ReturnCaseToWork
      // ChangeState stores the state set on the read case; the next read shows 2.
      Assert.Equal(0, locked.ChangeState());
      Assert.Equal(2, ReadCase(c.Id).State);
    }

    [Fact]
    public void Case_ForTransfer_SendAndReverse() {
      // State 3 puts the case into the group that GetCasesForTransfer lists.
      var c = CreateCase(U("T"), 3);
      var ids = new List<string>();
      // GetCasesForTransfer adds the ids to the given list and returns 0.
      Assert.Equal(0, c.GetCasesForTransfer(ids));
      Assert.Contains(c.Id, ids);

      Assert.Equal(0, new EprdCaseModelClient {Id = c.Id}.SendToReg());
      var read = ReadCase(c.Id);
      // After a successful send the case has state 5, Transfered 1 and Version 1, and the service
      // has set SetId and TransferTS.
      Assert.Equal(new object[] {5, 1, 1}, new object[] {read.State, read.Transfered, read.Version});
      Assert.NotNull(read.SetId);
      Assert.NotNull(read.TransferTS);
      // The list is cleared first because GetCasesForTransfer adds to it.
      ids.Clear();
      Assert.Equal(0, c.GetCasesForTransfer(ids));
      Assert.DoesNotContain(c.Id, ids);

      // Reverse on the read copy moves the case to state 7.
      Assert.Equal(0, read.Reverse());
      Assert.Equal(7, ReadCase(c.Id).State);
      Assert.Equal(-1, read.Reverse()); // das Register kennt das Storno schon
      Assert.False(string.IsNullOrEmpty(read.LastErrorMessage));
    }

    [Fact]
    public void Revocation_CreateUpdateReadSendDelete() {
      // Revocation without registry assent, created through the client.
      var r = NewRevocation<EprdRevocModelClient>(F.AdminId, 0);
      Assert.Equal(0, r.Create());
      // State 3 makes it show up in the for-transfer search below.
      r.State = 3;
      r.SexCode = "2";
      Assert.Equal(0, r.Update());
      var read = new EprdRevocModelClient {Id = r.Id};
      Assert.Equal(0, read.Read());
      Assert.Equal(new object[] {3, "2", r.InsuranceNr}, new object[] {read.State, read.SexCode, read.InsuranceNr});
      Assert.NotNull(read.ChangeTS);
      // The raw search row carries Id as a string; InsuranceNr comes from U, so Single finds only
      // this record.
      Assert.Equal(r.Id, Row("SEARCH_REVOCATIONS_FOR_TRANSFER", "optPatVersNr", r.InsuranceNr).Value<string>("Id"));

      Assert.Equal(0, new EprdRevocModelClient {Id = r.Id}.SendToReg());
      // After the send the revocation is in the archive search with StateKey 5.
      Assert.Equal(5, Row("SEARCH_REVOCATIONS_ARCHIVE", "optPatVersNr", r.InsuranceNr).Value<int>("StateKey"));
      Assert.Equal(0, read.Read());
      Assert.NotNull(read.TransferTS);

      // After Delete a fresh read returns 0 with InsuranceNr null.
      Assert.Equal(0, read.Delete());
      read = new EprdRevocModelClient {Id = r.Id};
      Assert.Equal(0, read.Read());
      Assert.Null(read.InsuranceNr);
    }

    [Fact]
    public void Disclosure_CreateWithNewId_UpdateReadSendDelete() {
      // U("Frau ") gives 13 characters (5 plus 8 hex) followed by CR LF and address lines; the
      // search below takes those 13 characters plus *, so it matches only this record despite the
      // line breaks.
      var name = U("Frau ") + "\r\nWeg 1\r\n12345 Ort";
      var d = new EprdDisModelClient {FkTypist = F.AdminId, State = 1, CreationTS = new DateTime(2025, 4, 1, 10, 0, 0),
                                      NamePat = name, InsuranceNr = "B987654321", Birthday = new DateTime(1970, 7, 7), SexCode = "2"};
      // Create fills the integer Id on the same object, which must be positive.
      Assert.Equal(0, d.Create());
      Assert.True(d.Id > 0);
      d.InsuranceNr = "B111";
      Assert.Equal(0, d.Update());
      var read = new EprdDisModelClient {Id = d.Id};
      Assert.Equal(0, read.Read());
      Assert.Equal("B111", read.InsuranceNr);
      Assert.Equal(d.Id, Row("SEARCH_DISCLOSURES_WORK", "optNamePat", name.Substring(0, 13) + "*").Value<int>("Id"));

      // Sending moves the disclosure to state 5 and gives it a request number starting with SA-,
      // which the archive search then finds.
      Assert.Equal(0, read.SendToReg());
      Assert.Equal(0, read.Read());
      Assert.Equal(5, read.State);
      Assert.StartsWith("SA-", read.RequestNr);
      Assert.Equal(d.Id, Row("SEARCH_DISCLOSURES_ARCHIVE", "optAuftragsNr", read.RequestNr).Value<int>("Id"));

      Assert.Equal(0, read.Delete());
      read = new EprdDisModelClient {Id = d.Id};
      Assert.Equal(0, read.Read());
      Assert.Null(read.NamePat);
    }

    [Fact]
    public void InternalArticle_CreateExistsReadUpdateDelete() {
      // Both idents are unique; nr is the primary one, nr2 the secondary one.
      string id = Guid.NewGuid().ToString(), nr = U("IA-"), nr2 = U("IB-");
      var p = new ProductModelClient {
        Id = id, ProductName = "Testschaft", ProducerCode = "102", ProductTypeCode = "1",
        Idents = {new ProductIdentModel {Ident = nr, IsPrimary = 1}, new ProductIdentModel {Ident = nr2, IsPrimary = 0}}
      };
      Assert.Equal(0, p.Create());
      // Asks INTERNAL_PRODUCT_EXISTS about one ident. A null producer code matches any producer; a
      // different code (103 against 102) matches nothing.
      bool Exists(string ident, string producer) =>
        Cmd<bool>("INTERNAL_PRODUCT_EXISTS", new SearchIntProductModel {Idents = {ident}, ProducerCode = producer});
      Assert.True(Exists(nr2, "102"));
      Assert.True(Exists(nr, null));
      Assert.False(Exists(nr, "103"));

      var read = new ProductModelClient {Id = id};
      Assert.Equal(1, read.Read());
      // Read returns 1. ProductNumber is the primary ident, and Producer holds the key table text
      // for code 102 rather than the code.
      Assert.Equal(new[] {nr, "Testschaft", "Endoplant AG", "1"}, new[] {read.ProductNumber, read.ProductName, read.Producer, read.ProductTypeCode});
      Assert.Equal(2, read.Idents.Count);

      p.ProductName = "Testschaft neu";
      // After removing the secondary ident and updating, nr2 no longer exists, so Update replaces
      // the whole ident list.
      p.Idents.RemoveAt(1);
      Assert.Equal(0, p.Update());
      read = new ProductModelClient {Id = id};
      Assert.Equal(1, read.Read());
      Assert.Equal("Testschaft neu", read.ProductName);
      Assert.False(Exists(nr2, null));
      // The internal article search reports the primary ident as PrimArticleNr.
      Assert.Equal(nr, Row("SEARCH_INTERNAL_ARTICLES", "optArticleNr", nr).Value<string>("PrimArticleNr"));

      Assert.Equal(0, p.Delete());
      Assert.False(Exists(nr, null));
      read = new ProductModelClient {Id = id};
      Assert.Equal(1, read.Read());
      // Read still returns 1 after Delete; a null ProductNumber shows removal.
      Assert.Null(read.ProductNumber);
    }

    [Fact]
    public void User_CreateUpdateDelete_LockedWhenInUse() {
      // GET_TYPISTS with a null parameter lists users; the admin account must be among them.
      Assert.Contains(Cmd<List<TypistModel>>("GET_TYPISTS", null), t => t.User == "admin");
      string user = U("u");
      // The password is stored as a salted MD5 hash made on the client, while LOGIN gets the plain
      // text; RoleCodes maps role code to role name.
      var u = new TypistModelClient {Id = Guid.NewGuid().ToString(), Name = "Test Arzt", User = user,
                                     Password = CipherFunctions.CreateSaltedMD5Hash("geheim1"), RoleCodes = {{"2", "Arzt"}}};
      Assert.Equal(0, u.Create());
      var login = new LoginModel {UserName = user, Password = "geheim1"};
      // Login returns the role map, which here holds only Arzt.
      Assert.Equal("Arzt", Cmd<LoginResultModel>("LOGIN", login).Roles.Single().Value);

      // wie UserEditorVM: ohne neues Passwort geht der gelesene Hash zurück
      var stored = new TypistModelClient {User = user};
      // Typist Read looks up by user name and returns 1, filling Id and the stored hash.
      Assert.Equal(1, stored.Read());
      var edit = new TypistModelClient {Id = stored.Id, Name = "Test Ärztin", User = user, Password = stored.Password,
                                        RoleCodes = {{"2", "Arzt"}, {"3", "Erfasser"}}};
      // Passing the stored hash unchanged keeps the old password, as the later login with geheim1
      // shows; the role map grows to two entries.
      Assert.Equal(0, edit.Update());
      var read = new TypistModelClient {User = user};
      Assert.Equal(1, read.Read());
      Assert.Equal(new object[] {u.Id, "Test Ärztin", 2}, new object[] {read.Id, read.Name, read.RoleCodes.Count});
      // Cmd asserts status 0, so the login must still work after the update.
      Cmd<LoginResultModel>("LOGIN", login);
      Assert.Equal(user, Row("SEARCH_USERS", "optName", user).Value<string>("UserName"));

      Assert.Equal(0, read.Delete());
      read = new TypistModelClient {User = user};
      Assert.Equal(1, read.Read());
      // Read returns 1 even for a deleted user; a null Id shows it is gone.
      Assert.Null(read.Id);

      // in Verwendung (Fall) -> gesperrt statt gelöscht
      u.Id = Guid.NewGuid().ToString();
      // The same user name is created again under a new Id, then a case is stored with it as
      // typist.
      Assert.Equal(0, u.Create());
      CreateCase(U("U"), 1, u.Id);
      // Delete returns 0 here too, but because a case references the user, the user is only
      // locked.
      Assert.Equal(0, u.Delete());
      // The earlier read object still holds the user name, so it reads the recreated user.
      Assert.Equal(1, read.Read());
      Assert.Equal(1, read.Locked);
      // A locked user cannot log in: LOGIN answers with status 2.
      Assert.Equal(2, EprdEditServiceHelper.ExecuteCommand(new JsonCommand("LOGIN", 1) {Param = JsonConvert.SerializeObject(login)}).Status);
    }

    [Fact]
    public void Mandant_ReadCreateUpdate() {
      var m = new MandantModelClient();
      // Before any mandant exists, Read returns 0 and Id comes back empty rather than null.
      Assert.Equal(0, m.Read());
      Assert.Equal("", m.Id); // noch keiner: MainVM legt ihn an
      m.Id = Guid.NewGuid().ToString();
      m.MandantNr = "4711";
      m.MandantName = "Klinik Test";
      m.IkNr = "260100001";
      m.BsNr = 2;
      // Create stores the new mandant with the id set above.
      Assert.Equal(0, m.Create());
      // Read takes no id: a fresh client loads the mandant just created, and Update then changes
      // its name.
      var read = new MandantModelClient();
      Assert.Equal(0, read.Read());
      read.MandantName = "Klinik Neu";
      Assert.Equal(0, read.Update());
      // Reading again into m shows the changed name and that both clients refer to the same Id.
      Assert.Equal(0, m.Read());
      Assert.Equal(new object[] {read.Id, "4711", "Klinik Neu", "260100001", 2}, new object[] {m.Id, m.MandantNr, m.MandantName, m.IkNr, m.BsNr});
    }

    [Fact]
    public void Surgeon_CreateUpdateReadDelete() {
      string id = Guid.NewGuid().ToString(), name = U("Op");
      var s = new SurgeonModelClient {Id = id, Title = "Dr.", Name = name, Firstname = "Eva"};
      Assert.Equal(0, s.Create());
      // The title changes after Create, so the read below checks that Update stored it.
      s.Title = "Prof. Dr.";
      Assert.Equal(0, s.Update());
      var read = new SurgeonModelClient {Id = id};
      Assert.Equal(0, read.Read());
      Assert.Equal(new[] {"Prof. Dr.", name, "Eva"}, new[] {read.Title, read.Name, read.Firstname});
      // The search row carries the id; GET_SURGEONS with a null parameter must list the new
      // surgeon too.
      Assert.Equal(id, Row("SEARCH_SURGEONS", "optName", name).Value<string>("Id"));
      Assert.Contains(Cmd<List<SurgeonModel>>("GET_SURGEONS", null), x => x.Id == id);
      Assert.Equal(0, s.Delete());
      read = new SurgeonModelClient {Id = id};
      Assert.Equal(0, read.Read());
      // After Delete, Read returns 0 and Name is null.
      Assert.Null(read.Name);
    }

    [Fact]
    public void ServiceUnreachable_ClientReportsItsOwnText() {
      // Closing the shared host makes the next client call fail at the transport level.
      F.Host.Close();
      try {
        var s = new SurgeonModelClient {Id = Guid.NewGuid().ToString()};
        // Read returns -1; the client puts its own fixed text into LastErrorMessage and the
        // technical cause into LastErrorMessageDetails.
        Assert.Equal(-1, s.Read());
        Assert.Equal("Fehler beim Lesen des Operateurs.", s.LastErrorMessage);
        Assert.False(string.IsNullOrEmpty(s.LastErrorMessageDetails));
      }
      finally {
        // A closed WebServiceHost cannot be opened again, so a new host on the same endpoint
        // replaces it for the later tests of the collection.
        F.Host = EprdEditServiceHost.Program.CreateHost(ServiceFixture.Setting("EprdEditServiceEndpoint"));
        F.Host.Open();
      }
    }
  }
}
