/*
 * Sends the service's commands through the fixture and checks what was stored. It covers
 * diagnostics and login, case searches per state group, product search with its external failover
 * and internal fallback, and the error answers for bad commands and refused transfers. Status 0
 * means success, 1 a warning and 2 an error. NewCase and NewRevocation also build the complete
 * records for ClientTests. Tests that close a listener start a new one in finally, because the
 * fixture is shared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using EprdEditServiceContracts.CommandModels;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EprdEdit.Tests
{
  /// <summary>
  /// Die Kommandos des Service, wie der Client sie sendet (GAPS.md L, Service-Seite), dann die Fehlerpfade.
  /// </summary>
  [Collection("Service")]
  public class ServiceTests
  {
    private readonly ServiceFixture F;

    public ServiceTests(ServiceFixture fixture) {
      F = fixture;
    }

    /// <summary>
    /// DateTime.Today has Kind Local; rebuilding it from ticks gives Kind Unspecified, so its JSON
    /// carries no offset, like values read back from the database.
    /// </summary>
    internal static readonly DateTime Today = new DateTime(DateTime.Today.Ticks); // ohne Kind, wie aus der DB

    /// <summary>
    /// Eight hex characters from a new Guid keep test keys unique in the shared database, e.g.
    /// U("S") gives S plus 8 characters.
    /// </summary>
    internal static string U(string prefix) => prefix + Guid.NewGuid().ToString("N").Substring(0, 8);

    private SearchResultModel<JObject> Search(string cmd, string field, string value) {
      return F.Call<SearchResultModel<JObject>>(cmd, new SearchModel {SearchField1 = field, SearchValue1 = value, MaxRowsPerPage = 50, SelectPage = 1});
    }

    /// <summary>Vollständiger Fall mit einer OP und einem Artikel (auch für die Client-Tests)</summary>
    internal static T NewCase<T>(string typist, string kis, int state = 1, int assentReg = 1) where T : EprdCaseModel, new() {
      // The surgery and the article point to the case and the surgery through FkCase and
      // FkSurgery, so both ids are made first.
      string id = Guid.NewGuid().ToString(), sId = Guid.NewGuid().ToString();
      // Entry three days ago and surgery two days ago keep the dates in order and in the past.
      var c = new T {
        Id = id, FkTypist = typist, State = state, CreationTS = new DateTime(2025, 3, 1, 9, 30, 0),
        EntryDate = Today.AddDays(-3), KISCaseNr = kis, InsuranceInstitutionNr = "109519005", InsuranceNr = "A123456789",
        Birthday = new DateTime(1950, 5, 17), SexCode = "2", Name = "Muster", FirstName = "Erika", Street = "Hauptstr. 1",
        Zip = "12345", Town = "Musterstadt", AssentReg = assentReg, AssentSave = 1, AssentWarn = 0, AssentStat = 1,
        Valid = 1, ActiveFlag = 1, Height = 170, Weight = 70
      };
      c.Surgeries.Add(new SurgeryModel {
        Id = sId, FkCase = id, Number = 1, SurgeryDate = Today.AddDays(-2), JointCode = "1", SideCode = "2",
        SurgeryTypeCode = "1", SurgeonName = "Schnitt", AsaCode = "2", QualImpInterventionCode = "J",
        EndoCertInterventionCode = "N", Comment = "Freitext zur OP"
      });
      // Amount 1.5 checks that decimal quantities survive the round trip.
      c.Surgeries[0].Articles.Add(new SurgeryArticleModel {
        Id = Guid.NewGuid().ToString(), FkSurgery = sId, PositionNr = 1, ArticleNr = "H-1001", ArticleTypeCode = "1",
        ProducerCode = "101", Description = "Hüftpfanne Demo 52 mm", Lot = "LOT4711", Amount = 1.5m, UnitCode = "1", SerialNr = "SN0815"
      });
      return c;
    }

    /// <summary>
    /// Stores the case through INSERT_EPRD_CASE; Ok fails the test on a non-zero status.
    /// </summary>
    private EprdCaseModel InsertCase(string kis, int state = 1, int assentReg = 1) {
      var c = NewCase<EprdCaseModel>(F.AdminId, kis, state, assentReg);
      F.Ok("INSERT_EPRD_CASE", c);
      return c;
    }

    /// <summary>
    /// AssentReg and the institution number are parameters, so the error tests can build refused
    /// and warned revocations.
    /// </summary>
    internal static T NewRevocation<T>(string typist, int assentReg, string ik = "109519005") where T : EprdRevocationModel, new() {
      return new T {
        Id = Guid.NewGuid().ToString(), FkTypist = typist, State = 1, CreationTS = new DateTime(2025, 4, 1, 10, 0, 0),
        InsuranceInstitutionNr = ik, InsuranceNr = U("W"), Birthday = new DateTime(1960, 1, 2), SexCode = "1",
        AssentReg = assentReg, AssentSave = 0, AssentWarn = 0, AssentStat = 0
      };
    }

    private EprdCaseModel GetCase(string id) => F.Call<EprdCaseModel>("GET_EPRD_CASE", id);

    [Fact]
    public void Diagnostics_SayHelloInfoAndTestCommand() {
      Assert.Equal("Hello", F.Channel().SayHello());
      var info = F.Channel().Info();
      // The database reports version 4.0.1, the level after the structure update.
      Assert.Equal("4.0.1", info.DbVersion);
      Assert.False(string.IsNullOrEmpty(info.ServiceVersion));
      var test = new ParamTestModel {IntValue = 7, DictionaryValue = new Dictionary<string, string> {{"a", "b"}}};
      // TESTCOMMAND answers with status 1 and returns the parameter it was sent.
      var res = F.Send("TESTCOMMAND", test);
      Assert.Equal(1, res.Status);
      Assert.Equal(7, JsonConvert.DeserializeObject<ParamTestModel>(res.Param).IntValue);
    }

    [Fact]
    public void Login_GoodAndBadPassword() {
      var ok = F.Call<LoginResultModel>("LOGIN", new LoginModel {UserName = "admin", Password = "admin123"});
      Assert.Equal("Administrator", ok.DisplayName);
      Assert.Equal("Admin", ok.Roles["1"]);
      // A wrong password gives status 2; an unknown user gets the fixed message below.
      Assert.Equal(2, F.Send("LOGIN", new LoginModel {UserName = "admin", Password = "falsch"}).Status);
      Assert.Equal("Benutzername oder Passwort unzulässig!", F.Send("LOGIN", new LoginModel {UserName = "niemand", Password = "x"}).Message);
    }

    [Fact]
    public void CaseSearch_PerStateGroup() {
      var p = U("S");
      // One case per state, all with the same prefix, so the search separates them from cases of
      // other tests.
      foreach (var state in new[] {1, 4, 3, 6, 5, 7, 8}) {
        InsertCase(p + state, state);
      }
      var groups = new Dictionary<string, int[]> {
        {"SEARCH_CASES_WORK", new[] {1, 4}}, {"SEARCH_CASES_FOR_TRANSFER", new[] {3, 6}}, {"SEARCH_CASES_ARCHIVE", new[] {5}},
        {"SEARCH_CASES_REVERSED", new[] {7}}, {"SEARCH_CASES_LOCKED", new[] {8}}
      };
      foreach (var g in groups) {
        var res = Search(g.Key, "optKHIntKennz", p + "*");
        // Each group must return exactly its states: two rows for work (1, 4), two for transfer
        // (3, 6), and one each for archive, reversed and locked.
        Assert.Equal(g.Value.Length, res.FilteredRowsCount);
        Assert.Equal(g.Value.OrderBy(x => x), res.Rows.Select(r => r.Value<int>("StateKey")).OrderBy(x => x));
      }
    }

    [Fact]
    public void ProductSearch_ExternalFailoverAndInternalFallback() {
      ProductSearchResModel Find(string text, bool onlyExternal = false) =>
        F.Call<ProductSearchResModel>("SEARCH_PRODUCT", new SearchProductModel {SearchText = text, OnlyExternal = onlyExternal});

      // K-5000 returns two products from the article service.
      Assert.Equal(2, Find("K-5000").Products.Count);
      var gs1 = Find("0104012345000016\u001d10LOT4711\u001d21SN0815");
      Assert.Equal(new[] {"04012345000016", "LOT4711", "SN0815", "H-1001"}, new[] {gs1.RefNumber, gs1.Lot, gs1.SerialNumber, gs1.Products.Single().ProductNumber});

      // nicht extern, aber intern: die Scan-Werte bleiben, die Artikelnummer ist der primäre Ident
      F.Ok("INSERT_INTERNAL_PRODUCT", new ProductModel {
        Id = Guid.NewGuid().ToString(), ProductName = "Intern 99", ProducerCode = "103", ProductTypeCode = "2",
        Idents = {new ProductIdentModel {Ident = "04012345000099", IsPrimary = 1}}
      });
      // The article service does not know this reference, so the internal article is used: the
      // scan values stay, and ProductNumber is its primary ident.
      var intern = Find("0104012345000099\u001d10CH-NONE\u001d21S77");
      Assert.Equal(new[] {"04012345000099", "CH-NONE", "S77", "04012345000099", "Intern 99"},
                   new[] {intern.RefNumber, intern.Lot, intern.SerialNumber, intern.Products.Single().ProductNumber, intern.Products[0].ProductName});
      // OnlyExternal skips the internal fallback, so nothing is found.
      Assert.Empty(Find("0104012345000099", true).Products);

      // unbekannter Hersteller 199 kommt (asynchron) in die Schlüsseltabelle, auch hinter einem bekannten
      Assert.Equal(new[] {"101", "199"}, Find("H-9001").Products.Select(x => x.ProducerCode));
      var added = false;
      // Polls GET_KEYS up to 50 times with 100 ms pauses, about five seconds in all, because the
      // producer is added asynchronously.
      for (var i = 0; i < 50 && !added; i++, Thread.Sleep(100)) {
        added = F.Call<KeyListModel>("GET_KEYS", "Hersteller")["Hersteller"].ContainsKey("199");
      }
      Assert.True(added);

      // With the primary article service closed, H-1002 must still come from the failover
      // listener.
      F.PrimaryArticles.Close();
      try {
        Assert.Equal("H-1002", Find("H-1002").Products.Single().ProductNumber);
      }
      finally {
        // A closed HttpListener cannot be started again, so a new one is started on the same
        // address.
        F.PrimaryArticles = ArticleService.ArticleServer.Start(ServiceFixture.Setting("PrimaryArticleService"));
      }
    }

    [Fact]
    public void Errors_UnknownCommandAndBadJson() {
      var unknown = F.Send("GIBT_ES_NICHT", null);
      Assert.Equal(2, unknown.Status);
      Assert.Contains("Unbekanntes Kommando", unknown.Message);

      // Invalid JSON sent raw over the channel reaches no command; the service answers with its
      // generic message and a null Param.
      var raw = JsonConvert.DeserializeObject<EprdEditServiceContracts.JsonResult>(F.Channel().ExecuteCommand("{kein json"));
      Assert.Equal(new object[] {2, "Fehler beim Ausführen eines Kommandos!", null}, new object[] {raw.Status, raw.Message, raw.Param});
      // The disclosure id must be numeric; a text parameter gives status 2.
      Assert.Equal(2, F.Send("GET_DISCLOSURE_FOR_ID", "keine Zahl").Status);
    }

    [Fact]
    public void Errors_RegistryRejectionWarningAndUnreachable() {
      // State 3 without registry assent: the registry refuses with status 2, the details mention
      // the assent, and the case moves to state 4.
      var c = InsertCase(U("R"), 3, 0); // ohne Einwilligung
      var res = F.Send("SEND_EPRD_CASE", c.Id);
      Assert.Equal(2, res.Status);
      Assert.Contains("Einwilligung", res.Details);
      Assert.Equal(4, GetCase(c.Id).State);

      // The registry refuses a two-digit institution number, and the revocation goes to state 4.
      var bad = NewRevocation<EprdRevocationModel>(F.AdminId, 0, "12");
      F.Ok("INSERT_REVOCATION", bad);
      Assert.Equal(2, F.Send("SEND_REVOCATION", bad.Id).Status);
      Assert.Equal(4, F.Call<EprdRevocationModel>("GET_REVOCATION_FOR_ID", bad.Id).State);

      // AssentReg 1 on a revocation gives only a warning: status 1, details naming AssentReg, and
      // the revocation is archived with state 5.
      var warn = NewRevocation<EprdRevocationModel>(F.AdminId, 1);
      F.Ok("INSERT_REVOCATION", warn);
      res = F.Send("SEND_REVOCATION", warn.Id);
      Assert.Equal(1, res.Status);
      Assert.Contains("AssentReg", res.Details);
      Assert.Equal(5, F.Call<EprdRevocationModel>("GET_REVOCATION_FOR_ID", warn.Id).State);

      var c2 = InsertCase(U("R"), 3);
      // With the registry unreachable the send fails with status 2 and the case goes to state 6,
      // not 4 as after a refusal.
      F.Registry.Close();
      try {
        Assert.Equal(2, F.Send("SEND_EPRD_CASE", c2.Id).Status);
        Assert.Equal(6, GetCase(c2.Id).State);
      }
      finally {
        // Starts a new registry listener for the later tests.
        F.Registry = Registry.RegistryServer.Start(ServiceFixture.Setting("RegistryService"));
      }
    }
  }
}
