/*
 * Checks the database handler's search queries directly, without the service. The fixture builds a
 * fresh database file, applies the structure update script, and inserts a fixed set of cases,
 * revocations, disclosures, internal articles and surgeons. Each test compares the ids a Get
 * method returns. Every database call goes through Db, which opens and closes its own handler. A
 * state list passed as a string selects which record states count, so the same data answers
 * different filters.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using EprdEditDBRepository;
using EprdEditDBRepository.Models;
using Xunit;

namespace EprdEdit.Tests
{
  /// <summary>
  /// Neue Test-DB (4.0), Update auf 4.0.1 wie EprdEditService.UpdateDB, dann Testdaten über EprdEditDBHandler.
  /// </summary>
  public class DbFixture
  {
    /// <summary>
    /// Integer id returned by the second disclosure insert, the only disclosure with a request
    /// number.
    /// </summary>
    public int AuskunftId;

    public DbFixture() {
      // Deleting the file first makes every run start from an empty database, so the expected ids
      // below hold.
      var datei = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["DBFile"]);
      if (File.Exists(datei)) {
        File.Delete(datei);
      }
      // Cases A, B, D and C get states 1, 2, 4 and 5; with the default state list only A, B and D
      // are visible.
      Db(db => {
        db.ExecuteScript(DBSkripte.UpdateStructure_4n0_1); // = Properties.Resources.UpdateStructure_4n0_1 des Service
        var admin = db.GetErfasserFuerBenutzer("admin").Id;
        db.InsertFall(Fall("A", "KH-100", "Müller", 1, "2024-03-10", "1950-05-17", "2024-03-10 08:00", "H-1001", "101", admin));
        db.InsertFall(Fall("B", "KH-101", "Maier", 2, "2024-03-11", "1960-03-11", "2024-03-11 09:00", "K-3001", "102", admin));
        db.InsertFall(Fall("D", "KH-102", "Schulz", 4, "2024-03-12", "1950-03-10", "2024-03-12 10:00", "H-1002", "101", admin));
        db.InsertFall(Fall("C", "KH-200", "Müller", 5, "2024-04-01", "1950-05-17", "2024-04-01 11:00", "K-3001", "102", admin));
        // W1 has state 1 and W2 state 5, so a search limited to (1,2,4) sees only W1.
        db.InsertWiderruf(new WiderrufModel {Id = "W1", Status = 1, ErstelltAm = new DateTime(2024, 5, 1), KKPat = "109519005", VNrPat = "A1"});
        db.InsertWiderruf(new WiderrufModel {Id = "W2", Status = 5, ErstelltAm = new DateTime(2024, 5, 2), KKPat = "109519005", VNrPat = "A2"});
        db.InsertSelbstAuskunft(new SelbstAuskunftModel {Status = 5, ErstelltAm = new DateTime(2024, 5, 3), NamePat = "Erika Muster"});
        AuskunftId = db.InsertSelbstAuskunft(new SelbstAuskunftModel {Status = 5, ErstelltAm = new DateTime(2024, 5, 4), AuftragsNr = "SA-20240504-0001"});
        var artikel = new IntArtikelModel {Id = "I1", ArtikelTyp_Code = "1", Hersteller_Code = "103", Bezeichnung = "Hüftkopf Intern"};
        // The first article has a primary and a secondary ident, so a search by the secondary
        // ident can still report the primary one.
        artikel.Idents.Add(new IntArtikelIdentModel {Ident = "INT-1", IsPrim = 1});
        artikel.Idents.Add(new IntArtikelIdentModel {Ident = "04000000000011"});
        db.InsertIntArtikel(artikel);
        db.InsertIntArtikel(new IntArtikelModel {Id = "I2", ArtikelTyp_Code = "2", Hersteller_Code = "101", Bezeichnung = "Knie Intern"});
        db.InsertOperateur(new OperateurModel {Id = "O1", Titel = "Dr.", Vorname = "Hans", Nachname = "Schnitt"});
        db.InsertOperateur(new OperateurModel {Id = "O2", Vorname = "Eva", Nachname = "Naht"});
        return 0;
      });
    }

    /// <summary>
    /// Opens a new handler for each call and closes it in finally, so a throwing action still
    /// releases the database file.
    /// </summary>
    public static T Db<T>(Func<EprdEditDBHandler, T> aktion) {
      var db = new EprdEditDBHandler();
      db.OpenDB();
      try {
        return aktion(db);
      }
      finally {
        db.CloseDB(true);
      }
    }

    /// <summary>
    /// Parses with the invariant culture, so the ISO strings read the same on any machine culture.
    /// </summary>
    private static DateTime D(string iso) => DateTime.Parse(iso, System.Globalization.CultureInfo.InvariantCulture);

    private static FallModel Fall(string id, string kh, string name, int status, string aufn, string geb, string erstellt,
                                  string artNr, string hersteller, string erfasser) {
      // Only case B gets sex code 1; the others get 2, which the second filter on W depends on.
      var fall = new FallModel {
        Id = id, FkErfasser = erfasser, Status = status, KhIntKennz = kh, Nachname = name, Vorname = "Erika", AufnDatum = D(aufn),
        GebDatumPat = D(geb), ErstelltAm = D(erstellt), Geschlecht_Code = id == "B" ? "1" : "2", EwReg = 1
      };
      // The surgery date is one day after admission, which the OP date filter depends on.
      var op = new OperationModel {Id = id + "-op", OPNummer = 1, OPDatum = D(aufn).AddDays(1), Gelenk_Code = "1", ASA_Code = "2"};
      op.OPArtikel.Add(new OPArtikelModel {Id = id + "-art", LfdNr = 1, ArtikelNr = artNr, Hersteller_Code = hersteller, Charge = "LOT-" + id, Menge = 1});
      fall.Operationen.Add(op);
      return fall;
    }
  }

  public class DbHandlerTests : IClassFixture<DbFixture>
  {
    private readonly DbFixture F;

    public DbHandlerTests(DbFixture fixture) {
      F = fixture;
    }

    private static SuchModel Such(string feld1 = null, string wert1 = null, string feld2 = null, string wert2 = null, int zeilen = 50, int seite = 1) {
      return new SuchModel {SuchFeld1 = feld1, SuchWert1 = wert1, SuchFeld2 = feld2, SuchWert2 = wert2, ZeilenProSeite = zeilen, AnzeigeSeite = seite};
    }

    /// <summary>
    /// Returns the ids sorted, so the comparison ignores list order; the default states (1,2,4)
    /// leave out case C.
    /// </summary>
    private static string[] Faelle(SuchModel such, string status = "(1,2,4)") {
      return DbFixture.Db(db => db.GetFaelle(such, status)).Zeilen.Select(z => z.Id).OrderBy(x => x).ToArray();
    }

    [Fact]
    public void TextMitPlatzhalter_UndVerknuepfteFilter() {
      // C is also named Müller but has state 5, so only A matches; matching ignores case and * is
      // a wildcard.
      Assert.Equal(new[] {"A"}, Faelle(Such("optPatName", "müll*")));
      // zweiter Filter (UND): Geschlecht "W" wie in der Trefferliste
      Assert.Equal(new[] {"A", "D"}, Faelle(Such("optKHIntKennz", "KH-1*", "optGeschlecht", "W")));
      Assert.Empty(Faelle(Such("optKHIntKennz", "KH_10*"))); // '_' gilt wörtlich
    }

    [Fact]
    public void DatumFilter_GanzerTagUndBereich() {
      // Datum ohne Uhrzeit auf Zeitstempel-Spalte = ganzer Tag
      Assert.Equal(new[] {"A"}, Faelle(Such("optErstelltAm", "10.03.2024")));
      // A range includes both end days: B's and D's admission days match, while A's lies before
      // the range.
      Assert.Equal(new[] {"B", "D"}, Faelle(Such("optAufnDatum", "11.03.2024 - 12.03.2024")));
      // <= includes the bound: A and B had surgery on or before it, while D's surgery is one day
      // later.
      Assert.Equal(new[] {"A", "B"}, Faelle(Such("optOPDatum", "<=12.03.2024")));
    }

    [Fact]
    public void ZahlFilter_AlterBeiAufnahme() {
      // A: Geburtstag nach der Aufnahme -> 73; D: 74; B: am Geburtstag 64
      Assert.Equal(new[] {"A"}, Faelle(Such("optAlterAufn", "73")));
      Assert.Equal(new[] {"B"}, Faelle(Such("optAlterAufn", "64")));
    }

    [Fact]
    public void ArtikelFilter_SuchenInDenArtikelnDesFalls() {
      // K-3001 also belongs to C, which the default states exclude.
      Assert.Equal(new[] {"B"}, Faelle(Such("optArtNr", "K-3001")));
      // The pattern is matched against the producer text from the key table, which B and C share
      // through code 102.
      Assert.Equal(new[] {"B", "C"}, Faelle(Such("optArtHersteller", "endoplant*"), "(2,5)")); // Herstellertext aus dem Schlüssel
      // A leading * matches the end of D's lot LOT-D only.
      Assert.Equal(new[] {"D"}, Faelle(Such("optArtCharge", "*-D")));
    }

    [Fact]
    public void Seiten_UndGefilterteAnzahl() {
      // Two rows per page, page 2: D and B fill page 1 and A is alone on page 2, yet the filtered
      // count covers all three rows.
      var seite2 = DbFixture.Db(db => db.GetFaelle(Such(zeilen: 2, seite: 2), "(1,2,4)"));
      Assert.Equal(3, seite2.AnzahlGefilterteZeilen);
      Assert.Equal(new[] {"A"}, seite2.Zeilen.Select(z => z.Id)); // neueste zuerst: D, B | A
      // Page 0 returns the same rows as page 1.
      var seite0 = DbFixture.Db(db => db.GetFaelle(Such(zeilen: 2, seite: 0), "(1,2,4)"));
      Assert.Equal(new[] {"D", "B"}, seite0.Zeilen.Select(z => z.Id));
    }

    [Fact]
    public void AndereListen_IhreFilter() {
      Assert.Equal(new[] {"W1"}, DbFixture.Db(db => db.GetWiderrufe(Such("optPatKK", "109519005"), "(1,2,4)")).Zeilen.Select(z => z.Id));
      // The first disclosure has no request number, so only the one stored in AuskunftId matches
      // SA-*.
      var auskunft = DbFixture.Db(db => db.GetSelbstAuskuenfte(Such("optAuftragsNr", "SA-*"), "(5)")).Zeilen.Single();
      Assert.Equal(F.AuskunftId, auskunft.Id);
      // Searching by the secondary ident returns the article with its primary ident and the
      // producer text for code 103.
      var artikel = DbFixture.Db(db => db.GetIntArtikel(Such("optArticleNr", "04000000000011"))).Zeilen.Single();
      Assert.Equal(("INT-1", "Orthoform Medizintechnik GmbH"), (artikel.PrimArtikelIdent, artikel.Hersteller));
      Assert.Equal("I2", DbFixture.Db(db => db.GetIntArtikel(Such("optProducer", "101"))).Zeilen.Single().Id);
      Assert.Equal("admin", DbFixture.Db(db => db.GetErfasser(Such("optName", "Admin*"))).Zeilen.Single().Benutzer);
      // eva without a wildcard still finds Eva, so the name search ignores case.
      Assert.Equal("O2", DbFixture.Db(db => db.GetOperateure(Such("optName", "eva"))).Zeilen.Single().Id);
    }
  }
}
