using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using EprdEditServiceContracts.CommandModels;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using xprocs;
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

    private static readonly DateTime Today = new DateTime(DateTime.Today.Ticks); // ohne Kind, wie aus der DB

    private static string U(string prefix) => prefix + Guid.NewGuid().ToString("N").Substring(0, 8);

    private SearchResultModel<JObject> Search(string cmd, string field, string value) {
      return F.Call<SearchResultModel<JObject>>(cmd, new SearchModel {SearchField1 = field, SearchValue1 = value, MaxRowsPerPage = 50, SelectPage = 1});
    }

    private EprdCaseModel NewCase(string kis, int state = 1, int assentReg = 1, string typist = null) {
      string id = Guid.NewGuid().ToString(), sId = Guid.NewGuid().ToString();
      var c = new EprdCaseModel {
        Id = id, FkTypist = typist ?? F.AdminId, State = state, CreationTS = new DateTime(2025, 3, 1, 9, 30, 0),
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
      c.Surgeries[0].Articles.Add(new SurgeryArticleModel {
        Id = Guid.NewGuid().ToString(), FkSurgery = sId, PositionNr = 1, ArticleNr = "H-1001", ArticleTypeCode = "1",
        ProducerCode = "101", Description = "Hüftpfanne Demo 52 mm", Lot = "LOT4711", Amount = 1.5m, UnitCode = "1", SerialNr = "SN0815"
      });
      return c;
    }

    private EprdCaseModel InsertCase(string kis, int state = 1, int assentReg = 1, string typist = null) {
      var c = NewCase(kis, state, assentReg, typist);
      F.Ok("INSERT_EPRD_CASE", c);
      return c;
    }

    private EprdCaseModel GetCase(string id) => F.Call<EprdCaseModel>("GET_EPRD_CASE", id);

    [Fact]
    public void Login_GoodAndBadPassword() {
      var ok = F.Call<LoginResultModel>("LOGIN", new LoginModel {UserName = "admin", Password = "admin123"});
      Assert.Equal("Administrator", ok.DisplayName);
      Assert.Equal("Admin", ok.Roles["1"]);
      Assert.Equal(2, F.Send("LOGIN", new LoginModel {UserName = "admin", Password = "falsch"}).Status);
      Assert.Equal("Benutzername oder Passwort unzulässig!", F.Send("LOGIN", new LoginModel {UserName = "niemand", Password = "x"}).Message);
    }

    [Fact]
    public void Keys_AllOrOneTable() {
      var all = F.Call<KeyListModel>("GET_KEYS", null);
      foreach (var name in new[] {"Geschlecht", "Gelenk", "Seite", "EingriffArt", "ASA", "JNU", "ArtikelTyp", "Hersteller", "Einheit"}) {
        Assert.True(all.ContainsKey(name), name);
      }
      var seite = F.Call<KeyListModel>("GET_KEYS", "Seite");
      Assert.Equal(new[] {"Seite"}, seite.Keys.ToArray());
      Assert.Equal(new[] {"1", "2"}, seite["Seite"].Keys.Take(2).ToArray());
    }

    [Fact]
    public void Case_InsertReadUpdateDelete_AndKisLookup() {
      var kis = U("K");
      var c = InsertCase(kis);
      var read = GetCase(c.Id);
      Assert.Equal(JsonConvert.SerializeObject(c.Surgeries), JsonConvert.SerializeObject(read.Surgeries));
      Assert.Equal(new object[] {kis, "109519005", "Muster", 1, 170}, new object[] {read.KISCaseNr, read.InsuranceInstitutionNr, read.Name, read.AssentStat, read.Height});
      Assert.Equal(c.Id, F.Call<EprdCaseModel>("GET_EPRD_CASE_FOR_KIS_CASE_NR", kis).Id);
      Assert.Null(F.Call<EprdCaseModel>("GET_EPRD_CASE_FOR_KIS_CASE_NR", U("N")).KISCaseNr);

      c.Name = "Geändert";
      c.State = 2;
      c.ChangeTS = new DateTime(2025, 3, 2, 8, 0, 0);
      c.Surgeries[0].Articles.Clear();
      c.Surgeries[0].Comment = "neu";
      F.Ok("UPDATE_EPRD_CASE", c);
      read = GetCase(c.Id);
      Assert.Equal(new object[] {"Geändert", 2, "neu", 0}, new object[] {read.Name, read.State, read.Surgeries.Single().Comment, read.Surgeries[0].Articles.Count});

      F.Ok("DELETE_EPRD_CASE", c.Id);
      Assert.Null(GetCase(c.Id).KISCaseNr);
    }

    [Fact]
    public void CaseSearch_PerStateGroup() {
      var p = U("S");
      foreach (var state in new[] {1, 4, 3, 6, 5, 7, 8}) {
        InsertCase(p + state, state);
      }
      var groups = new Dictionary<string, int[]> {
        {"SEARCH_CASES_WORK", new[] {1, 4}}, {"SEARCH_CASES_FOR_TRANSFER", new[] {3, 6}}, {"SEARCH_CASES_ARCHIVE", new[] {5}},
        {"SEARCH_CASES_REVERSED", new[] {7}}, {"SEARCH_CASES_LOCKED", new[] {8}}
      };
      foreach (var g in groups) {
        var res = Search(g.Key, "optKHIntKennz", p + "*");
        Assert.Equal(g.Value.Length, res.FilteredRowsCount);
        Assert.Equal(g.Value.OrderBy(x => x), res.Rows.Select(r => r.Value<int>("StateKey")).OrderBy(x => x));
      }
    }

    [Fact]
    public void PlausiCheck_WarningsAndErrors() {
      var c = NewCase(U("P"));
      c.Surgeries[0].SurgeryDate = DateTime.Today.AddYears(-3);
      c.EntryDate = DateTime.Today.AddYears(-3).AddDays(-1);
      var res = F.Call<PlausiCheckResModel>("DO_EPRD_PLAUSICHECK", c);
      Assert.Equal(0, res.ResultState);
      Assert.Equal("1", res.Warnings.Single().Key);

      c.InsuranceInstitutionNr = "12";
      var bad = F.Send("DO_EPRD_PLAUSICHECK", c);
      Assert.Equal(2, bad.Status);
      Assert.Contains("Institutionskennzeichen", bad.Details);
    }

    [Fact]
    public void LockAndChangeState() {
      var c = InsertCase(U("L"), 2);
      F.Ok("LOCK_EPRD_CASE", c.Id);
      Assert.Equal(8, GetCase(c.Id).State);
      c.State = 3;
      Assert.Equal(3, F.Call<EprdCaseModel>("CHANGE_EPRD_CASE_STATE", c).State);
      Assert.Equal(3, GetCase(c.Id).State);
    }

    [Fact]
    public void CasesForTransfer_SendAndReverse() {
      var c = InsertCase(U("T"), 3);
      Assert.Contains(c.Id, F.Call<List<string>>("GET_EPRD_CASES_FOR_TRANSFER", ""));

      var sent = F.Call<EprdCaseModel>("SEND_EPRD_CASE", c.Id);
      Assert.Equal(new object[] {5, 1, 1}, new object[] {sent.State, sent.Transfered, sent.Version});
      var read = GetCase(c.Id);
      Assert.Equal(new object[] {5, sent.SetId, 1}, new object[] {read.State, read.SetId, read.Transfered});
      Assert.NotNull(read.TransferTS);
      Assert.DoesNotContain(c.Id, F.Call<List<string>>("GET_EPRD_CASES_FOR_TRANSFER", ""));

      F.Ok("REVERSE_EPRD_CASE", c.Id);
      Assert.Equal(7, GetCase(c.Id).State);
      Assert.Equal(2, F.Send("REVERSE_EPRD_CASE", c.Id).Status); // das Register kennt das Storno schon
    }

    [Fact]
    public void ProductSearch_ExternalFailoverAndInternalFallback() {
      ProductSearchResModel Find(string text, bool onlyExternal = false) =>
        F.Call<ProductSearchResModel>("SEARCH_PRODUCT", new SearchProductModel {SearchText = text, OnlyExternal = onlyExternal});

      Assert.Equal(2, Find("K-5000").Products.Count);
      var gs1 = Find("0104012345000016\u001d10LOT4711\u001d21SN0815");
      Assert.Equal(new[] {"04012345000016", "LOT4711", "SN0815", "H-1001"}, new[] {gs1.RefNumber, gs1.Lot, gs1.SerialNumber, gs1.Products.Single().ProductNumber});

      // nicht extern, aber intern: die Scan-Werte bleiben, die Artikelnummer ist der primäre Ident
      F.Ok("INSERT_INTERNAL_PRODUCT", new ProductModel {
        Id = Guid.NewGuid().ToString(), ProductName = "Intern 99", ProducerCode = "103", ProductTypeCode = "2",
        Idents = {new ProductIdentModel {Ident = "04012345000099", IsPrimary = 1}}
      });
      var intern = Find("0104012345000099\u001d10CH-NONE\u001d21S77");
      Assert.Equal(new[] {"04012345000099", "CH-NONE", "S77", "04012345000099", "Intern 99"},
                   new[] {intern.RefNumber, intern.Lot, intern.SerialNumber, intern.Products.Single().ProductNumber, intern.Products[0].ProductName});
      Assert.Empty(Find("0104012345000099", true).Products);

      // unbekannter Hersteller 199 kommt (asynchron) in die Schlüsseltabelle
      Assert.Equal("199", Find("H-9001").Products.Single().ProducerCode);
      var added = false;
      for (var i = 0; i < 50 && !added; i++, Thread.Sleep(100)) {
        added = F.Call<KeyListModel>("GET_KEYS", "Hersteller")["Hersteller"].ContainsKey("199");
      }
      Assert.True(added);

      F.PrimaryArticles.Close();
      try {
        Assert.Equal("H-1002", Find("H-1002").Products.Single().ProductNumber);
      }
      finally {
        F.PrimaryArticles = ArticleService.ArticleServer.Start(ServiceFixture.Setting("PrimaryArticleService"));
      }
    }

    [Fact]
    public void InternalArticles_CrudSearchAndExists() {
      string id = Guid.NewGuid().ToString(), nr = U("IA-"), nr2 = U("IB-");
      var p = new ProductModel {
        Id = id, ProductName = "Testschaft", ProducerCode = "102", ProductTypeCode = "1",
        Idents = {new ProductIdentModel {Ident = nr, IsPrimary = 1}, new ProductIdentModel {Ident = nr2, IsPrimary = 0}}
      };
      F.Ok("INSERT_INTERNAL_PRODUCT", p);
      bool Exists(string ident, string producer) =>
        F.Call<bool>("INTERNAL_PRODUCT_EXISTS", new SearchIntProductModel {Idents = {ident}, ProducerCode = producer});
      Assert.True(Exists(nr2, "102"));
      Assert.True(Exists(nr, null));
      Assert.False(Exists(nr, "103"));

      var read = F.Call<ProductModel>("GET_INTERNAL_PRODUCT", id);
      Assert.Equal(new[] {nr, "Testschaft", "Endoplant AG", "1"}, new[] {read.ProductNumber, read.ProductName, read.Producer, read.ProductTypeCode});
      Assert.Equal(2, read.Idents.Count);

      p.ProductName = "Testschaft neu";
      p.Idents.RemoveAt(1);
      F.Ok("UPDATE_INTERNAL_PRODUCT", p);
      read = F.Call<ProductModel>("GET_INTERNAL_PRODUCT", id);
      Assert.Equal("Testschaft neu", read.ProductName);
      Assert.False(Exists(nr2, null));
      var row = Search("SEARCH_INTERNAL_ARTICLES", "optArticleNr", nr).Rows.Single();
      Assert.Equal(new[] {id, nr}, new[] {row.Value<string>("Id"), row.Value<string>("PrimArticleNr")});

      F.Ok("DELETE_INTERNAL_PRODUCT", id);
      Assert.False(Exists(nr, null));
      Assert.Null(F.Call<ProductModel>("GET_INTERNAL_PRODUCT", id).ProductNumber);
    }

    [Fact]
    public void Users_CrudLockInsteadOfDeleteAndTypists() {
      Assert.Contains(F.Call<List<TypistModel>>("GET_TYPISTS", null), t => t.User == "admin");
      string user = U("u"), id = Guid.NewGuid().ToString();
      var u = new TypistModel {Id = id, Name = "Test Arzt", User = user, Password = CipherFunctions.CreateSaltedMD5Hash("geheim1"),
                               RoleCodes = {{"2", "Arzt"}}};
      F.Ok("INSERT_USER", u);
      var login = new LoginModel {UserName = user, Password = "geheim1"};
      Assert.Equal("Arzt", F.Call<LoginResultModel>("LOGIN", login).Roles.Single().Value);

      u.Name = "Test Ärztin";
      u.Password = null; // leer: gespeicherter Hash bleibt
      u.RoleCodes.Add("3", "Erfasser");
      F.Ok("UPDATE_USER", u);
      var read = F.Call<TypistModel>("GET_USER_FOR_USERNAME", user);
      Assert.Equal(new object[] {id, "Test Ärztin", 2}, new object[] {read.Id, read.Name, read.RoleCodes.Count});
      Assert.Equal(0, F.Send("LOGIN", login).Status);
      Assert.Equal(user, Search("SEARCH_USERS", "optName", user).Rows.Single().Value<string>("UserName"));

      F.Ok("DELETE_USER", id);
      Assert.Null(F.Call<TypistModel>("GET_USER_FOR_USERNAME", user).Id);

      // in Verwendung (Fall) -> gesperrt statt gelöscht
      u.Id = Guid.NewGuid().ToString();
      u.Password = CipherFunctions.CreateSaltedMD5Hash("geheim1");
      F.Ok("INSERT_USER", u);
      InsertCase(U("U"), 1, 1, u.Id);
      F.Ok("DELETE_USER", u.Id);
      Assert.Equal(1, F.Call<TypistModel>("GET_USER_FOR_USERNAME", user).Locked);
      Assert.Equal(2, F.Send("LOGIN", login).Status);
    }

    [Fact]
    public void Mandant_ReadInsertUpdate() {
      Assert.Equal("", F.Call<MandantModel>("GET_MANDANT", "").Id);
      var m = new MandantModel {Id = Guid.NewGuid().ToString(), MandantNr = "4711", MandantName = "Klinik Test", IkNr = "260100001", BsNr = 2, Standort = "01"};
      F.Ok("INSERT_MANDANT", m);
      m.MandantName = "Klinik Neu";
      F.Ok("UPDATE_MANDANT", m);
      var read = F.Call<MandantModel>("GET_MANDANT", "");
      Assert.Equal(new object[] {m.Id, "4711", "Klinik Neu", "260100001", 2}, new object[] {read.Id, read.MandantNr, read.MandantName, read.IkNr, read.BsNr});
    }

    [Fact]
    public void Surgeons_CrudSearchAndList() {
      string id = Guid.NewGuid().ToString(), name = U("Op");
      var s = new SurgeonModel {Id = id, Title = "Dr.", Name = name, Firstname = "Eva"};
      F.Ok("INSERT_SURGEON", s);
      s.Title = "Prof. Dr.";
      F.Ok("UPDATE_SURGEON", s);
      var read = F.Call<SurgeonModel>("GET_SURGEON_FOR_ID", id);
      Assert.Equal(new[] {"Prof. Dr.", name, "Eva"}, new[] {read.Title, read.Name, read.Firstname});
      Assert.Equal(id, Search("SEARCH_SURGEONS", "optName", name).Rows.Single().Value<string>("Id"));
      Assert.Contains(F.Call<List<SurgeonModel>>("GET_SURGEONS", null), x => x.Id == id);
      F.Ok("DELETE_SURGEON", id);
      Assert.Null(F.Call<SurgeonModel>("GET_SURGEON_FOR_ID", id).Name);
    }

    private EprdRevocationModel NewRevocation(int assentReg, string ik = "109519005") {
      return new EprdRevocationModel {
        Id = Guid.NewGuid().ToString(), FkTypist = F.AdminId, State = 1, CreationTS = new DateTime(2025, 4, 1, 10, 0, 0),
        InsuranceInstitutionNr = ik, InsuranceNr = U("W"), Birthday = new DateTime(1960, 1, 2), SexCode = "1",
        AssentReg = assentReg, AssentSave = 0, AssentWarn = 0, AssentStat = 0
      };
    }

    [Fact]
    public void Revocations_CrudSearchAndSend() {
      var r = NewRevocation(0);
      F.Ok("INSERT_REVOCATION", r);
      r.State = 3;
      r.SexCode = "2";
      F.Ok("UPDATE_REVOCATION", r);
      var read = F.Call<EprdRevocationModel>("GET_REVOCATION_FOR_ID", r.Id);
      Assert.Equal(new object[] {3, "2", r.InsuranceNr}, new object[] {read.State, read.SexCode, read.InsuranceNr});
      Assert.Equal(r.Id, Search("SEARCH_REVOCATIONS_FOR_TRANSFER", "optPatVersNr", r.InsuranceNr).Rows.Single().Value<string>("Id"));

      F.Ok("SEND_REVOCATION", r.Id);
      Assert.Equal(5, Search("SEARCH_REVOCATIONS_ARCHIVE", "optPatVersNr", r.InsuranceNr).Rows.Single().Value<int>("StateKey"));
      Assert.NotNull(F.Call<EprdRevocationModel>("GET_REVOCATION_FOR_ID", r.Id).TransferTS);

      F.Ok("DELETE_REVOCATION", r.Id);
      Assert.Null(F.Call<EprdRevocationModel>("GET_REVOCATION_FOR_ID", r.Id).InsuranceNr);
    }

    [Fact]
    public void Disclosures_CrudSearchAndSend() {
      var name = U("Frau ") + "\r\nWeg 1\r\n12345 Ort";
      var d = new EprdDisclosureModel {FkTypist = F.AdminId, State = 1, CreationTS = new DateTime(2025, 4, 1, 10, 0, 0),
                                       NamePat = name, InsuranceNr = "B987654321", Birthday = new DateTime(1970, 7, 7), SexCode = "2"};
      d.Id = F.Call<int>("INSERT_DISCLOSURE", d);
      Assert.True(d.Id > 0);
      d.InsuranceNr = "B111";
      F.Ok("UPDATE_DISCLOSURE", d);
      Assert.Equal("B111", F.Call<EprdDisclosureModel>("GET_DISCLOSURE_FOR_ID", d.Id).InsuranceNr);
      Assert.Equal(d.Id, Search("SEARCH_DISCLOSURES_WORK", "optNamePat", name.Substring(0, 13) + "*").Rows.Single().Value<int>("Id"));

      F.Ok("SEND_DISCLOSURE", d.Id);
      var read = F.Call<EprdDisclosureModel>("GET_DISCLOSURE_FOR_ID", d.Id);
      Assert.Equal(5, read.State);
      Assert.StartsWith("SA-", read.RequestNr);
      Assert.Equal(d.Id, Search("SEARCH_DISCLOSURES_ARCHIVE", "optAuftragsNr", read.RequestNr).Rows.Single().Value<int>("Id"));

      F.Ok("DELETE_DISCLOSURE", d.Id);
      Assert.Null(F.Call<EprdDisclosureModel>("GET_DISCLOSURE_FOR_ID", d.Id).NamePat);
    }

    [Fact]
    public void Errors_UnknownCommandAndBadJson() {
      var unknown = F.Send("GIBT_ES_NICHT", null);
      Assert.Equal(2, unknown.Status);
      Assert.Contains("Unbekanntes Kommando", unknown.Message);

      var raw = JsonConvert.DeserializeObject<EprdEditServiceContracts.JsonResult>(F.Channel().ExecuteCommand("{kein json"));
      Assert.Equal(new object[] {2, "Fehler beim Ausführen eines Kommandos!", null}, new object[] {raw.Status, raw.Message, raw.Param});
      Assert.Equal(2, F.Send("GET_DISCLOSURE_FOR_ID", "keine Zahl").Status);
    }

    [Fact]
    public void Errors_RegistryRejectionWarningAndUnreachable() {
      var c = InsertCase(U("R"), 3, 0); // ohne Einwilligung
      var res = F.Send("SEND_EPRD_CASE", c.Id);
      Assert.Equal(2, res.Status);
      Assert.Contains("Einwilligung", res.Details);
      Assert.Equal(4, GetCase(c.Id).State);

      var bad = NewRevocation(0, "12");
      F.Ok("INSERT_REVOCATION", bad);
      Assert.Equal(2, F.Send("SEND_REVOCATION", bad.Id).Status);
      Assert.Equal(4, F.Call<EprdRevocationModel>("GET_REVOCATION_FOR_ID", bad.Id).State);

      var warn = NewRevocation(1);
      F.Ok("INSERT_REVOCATION", warn);
      res = F.Send("SEND_REVOCATION", warn.Id);
      Assert.Equal(1, res.Status);
      Assert.Contains("AssentReg", res.Details);
      Assert.Equal(5, F.Call<EprdRevocationModel>("GET_REVOCATION_FOR_ID", warn.Id).State);

      var c2 = InsertCase(U("R"), 3);
      F.Registry.Close();
      try {
        Assert.Equal(2, F.Send("SEND_EPRD_CASE", c2.Id).Status);
        Assert.Equal(6, GetCase(c2.Id).State);
      }
      finally {
        F.Registry = Registry.RegistryServer.Start(ServiceFixture.Setting("RegistryService"));
      }
    }
  }
}
