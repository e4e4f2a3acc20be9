/*
 * Builds the paged searches for cases, revocations, self-reports, internal articles, users and
 * surgeons from static tables of search fields. Each public Get method passes its select list,
 * FROM clause, optional status condition, field table, sort order and row reader to Suchen. Suchen
 * turns each filled filter slot into one condition through Bedingung, joins the conditions with
 * AND, counts all matches, then reads one page. Each filter value ends up in a numbered parameter;
 * only fixed SQL fragments from this class and a status list checked by StatusBedingung are put
 * into the SQL text. Invalid input throws ArgumentException.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using EprdEditDBRepository.Models;

namespace EprdEditDBRepository
{
  /// <summary>
  /// Suchen mit SuchModel: bis zu drei Filter je Optionsname, Statusliste, gefilterte Anzahl und Seite.
  /// Filterwerte (Syntax wie der Client sie prüft): Text mit '*' als Platzhalter, Datum "dd.MM.yyyy" bzw.
  /// "dd.MM.yyyy HH:mm:ss" mit &lt;, &lt;=, &gt;, &gt;= oder Bereich "D1-D2", Zahlen, Ja/Nein (0/1/t/f/w/true/false).
  /// </summary>
  public partial class EprdEditDBHandler
  {
    /// <summary>
    /// Selects the branch in Bedingung: LIKE pattern, date comparison, integer equality or 0/1
    /// equality.
    /// </summary>
    private enum FilterArt { Text, Datum, Zahl, JaNein }

    /// <summary>
    /// Ein Suchfeld: die Spaltenausdrücke (ODER-verknüpft) und optional ein Rahmen, in den die Bedingung als {0} kommt.
    /// </summary>
    private class SuchFeld
    {
      /// <summary>
      /// Decides how Bedingung parses the value and which comparison it builds.
      /// </summary>
      public FilterArt Art;
      /// <summary>
      /// SQL expressions tested with the same value. They are ORed, so one matching expression is
      /// enough.
      /// </summary>
      public string[] Ausdruecke;
      /// <summary>
      /// Format string with {0} as the only placeholder; string.Format would fail on any other
      /// brace in it.
      /// </summary>
      public string Rahmen;
      /// <summary>
      /// Optional rewrite of the trimmed value before it is parsed.
      /// </summary>
      public Func<string, string> Umsetzung;

      /// <summary>
      /// Rahmen and Umsetzung are not constructor arguments; they are set by object initializers in
      /// the field tables.
      /// </summary>
      public SuchFeld(FilterArt art, params string[] ausdruecke) {
        Art = art;
        Ausdruecke = ausdruecke;
      }
    }

    /// <summary>
    /// Returns a correlated subselect that maps a code to its key text. tabelle is placed in a
    /// quoted literal and is only passed fixed names here.
    /// </summary>
    private static string SchluesselText(string tabelle, string codeAusdruck) {
      return "(SELECT sw.Bezeichnung FROM SchluesselWert sw JOIN Schluessel sk ON sk.Id = sw.FkSchluessel " +
             "WHERE sk.Name = '" + tabelle + "' AND sw.Code = " + codeAusdruck + ")";
    }

    /// <summary>
    /// Age in full years at admission: the year difference minus 1 when the admission month-day
    /// comes before the birthday. Example: birth 15.08.1960 and admission 10.03.2024 give 64 minus
    /// ('03-10' &lt; '08-15' = 1), so 63.
    /// </summary>
    private const string AlterAufnSql =
      "(CAST(strftime('%Y', f.AufnDatum) AS INTEGER) - CAST(strftime('%Y', f.GebDatumPat) AS INTEGER)" +
      " - (strftime('%m-%d', f.AufnDatum) < strftime('%m-%d', f.GebDatumPat)))";

    /// <summary>
    /// Matches a case when any article of any of its operations meets the condition inserted at
    /// {0}.
    /// </summary>
    private const string FallArtikelRahmen =
      "EXISTS (SELECT 1 FROM EprdOPArtikel a JOIN EprdOperation o ON o.Id = a.FkEprdOperation WHERE o.FkEprdFall = f.Id AND {0})";

    /// <summary>
    /// Keys are the option names sent in SuchModel.SuchFeld1..3. Expressions use the aliases f and
    /// e from the FROM clause of GetFaelle; o and a are defined only inside their Rahmen.
    /// optPatName also tests "Nachname, Vorname", so "Meier, A*" matches. optGeschlecht turns M/W
    /// into codes 1/2 before matching code or key text.
    /// </summary>
    private static readonly Dictionary<string, SuchFeld> FallSuchFelder = new Dictionary<string, SuchFeld> {
      ["optKHIntKennz"] = new SuchFeld(FilterArt.Text, "f.KhIntKennz"),
      ["optPatName"] = new SuchFeld(FilterArt.Text, "f.Nachname", "f.Vorname", "f.Nachname || ', ' || f.Vorname"),
      ["optPatVersNr"] = new SuchFeld(FilterArt.Text, "f.VNrPat"),
      ["optPatKK"] = new SuchFeld(FilterArt.Text, "f.KKPat"),
      ["optAufnDatum"] = new SuchFeld(FilterArt.Datum, "f.AufnDatum"),
      ["optOPDatum"] = new SuchFeld(FilterArt.Datum, "o.OPDatum") {
        Rahmen = "EXISTS (SELECT 1 FROM EprdOperation o WHERE o.FkEprdFall = f.Id AND {0})"
      },
      ["optAlterAufn"] = new SuchFeld(FilterArt.Zahl, AlterAufnSql),
      ["optGebDatum"] = new SuchFeld(FilterArt.Datum, "f.GebDatumPat"),
      // Code oder Text; "M"/"W" wie in der Trefferliste
      ["optGeschlecht"] = new SuchFeld(FilterArt.Text, "f.Geschlecht_Code", SchluesselText("Geschlecht", "f.Geschlecht_Code")) {
        Umsetzung = w => w.Equals("M", StringComparison.OrdinalIgnoreCase) ? "1" : w.Equals("W", StringComparison.OrdinalIgnoreCase) ? "2" : w
      },
      ["optArtNr"] = new SuchFeld(FilterArt.Text, "a.ArtikelNr") {Rahmen = FallArtikelRahmen},
      ["optArtCharge"] = new SuchFeld(FilterArt.Text, "a.Charge") {Rahmen = FallArtikelRahmen},
      ["optArtHersteller"] = new SuchFeld(FilterArt.Text, "a.Hersteller_Code", SchluesselText("Hersteller", "a.Hersteller_Code")) {
        Rahmen = FallArtikelRahmen
      },
      ["optErfasser"] = new SuchFeld(FilterArt.Text, "e.Name", "e.Benutzer"),
      ["optErstelltAm"] = new SuchFeld(FilterArt.Datum, "f.ErstelltAm"),
      ["optEWReg"] = new SuchFeld(FilterArt.JaNein, "f.EwReg"),
      ["optEWSpei"] = new SuchFeld(FilterArt.JaNein, "f.EwSpei"),
      ["optEWFrueh"] = new SuchFeld(FilterArt.JaNein, "f.EwFrueh"),
      ["optEWKhAw"] = new SuchFeld(FilterArt.JaNein, "f.EwKhAw")
    };

    /// <summary>
    /// Aliases refer to w from the FROM clause of GetWiderrufe.
    /// </summary>
    private static readonly Dictionary<string, SuchFeld> WiderrufSuchFelder = new Dictionary<string, SuchFeld> {
      ["optPatVersNr"] = new SuchFeld(FilterArt.Text, "w.VNrPat"),
      ["optPatKK"] = new SuchFeld(FilterArt.Text, "w.KKPat"),
      ["optGebDatum"] = new SuchFeld(FilterArt.Datum, "w.GebDatumPat")
    };

    /// <summary>
    /// Aliases refer to s from the FROM clause of GetSelbstAuskuenfte.
    /// </summary>
    private static readonly Dictionary<string, SuchFeld> SelbstAuskunftSuchFelder = new Dictionary<string, SuchFeld> {
      ["optNamePat"] = new SuchFeld(FilterArt.Text, "s.NamePat"),
      ["optPatVersNr"] = new SuchFeld(FilterArt.Text, "s.VNrPat"),
      ["optAuftragsNr"] = new SuchFeld(FilterArt.Text, "s.AuftragsNr")
    };

    /// <summary>
    /// optArticleNr matches when any ident of the article fits. optProducer tests both the maker
    /// code and its key text.
    /// </summary>
    private static readonly Dictionary<string, SuchFeld> IntArtikelSuchFelder = new Dictionary<string, SuchFeld> {
      ["optArticleNr"] = new SuchFeld(FilterArt.Text, "i.Ident") {
        Rahmen = "EXISTS (SELECT 1 FROM IntArtikelIdent i WHERE i.FkIntArtikel = a.Id AND {0})"
      },
      ["optArticleName"] = new SuchFeld(FilterArt.Text, "a.Bezeichnung"),
      ["optProducer"] = new SuchFeld(FilterArt.Text, "a.Hersteller_Code", SchluesselText("Hersteller", "a.Hersteller_Code"))
    };

    /// <summary>
    /// Matches either the display name or the login name.
    /// </summary>
    private static readonly Dictionary<string, SuchFeld> ErfasserSuchFelder = new Dictionary<string, SuchFeld> {
      ["optName"] = new SuchFeld(FilterArt.Text, "e.Name", "e.Benutzer")
    };

    /// <summary>
    /// Matches either the last or the first name.
    /// </summary>
    private static readonly Dictionary<string, SuchFeld> OperateurSuchFelder = new Dictionary<string, SuchFeld> {
      ["optName"] = new SuchFeld(FilterArt.Text, "o.Nachname", "o.Vorname")
    };

    #region Suchen

    public SuchErgebnisModel<FallZeileModel> GetFaelle(SuchModel such, string statusFilter) {
      // OPDatum is the earliest operation date of the case and is null when it has no operation.
      const string auswahl = "f.Id, f.Status, f.ErstelltAm, f.AufnDatum, e.Name AS Erfasser, f.KhIntKennz, f.KKPat, f.Nachname, f.Vorname, " +
                             "(SELECT MIN(o.OPDatum) FROM EprdOperation o WHERE o.FkEprdFall = f.Id) AS OPDatum, f.VNrPat, " +
                             AlterAufnSql + " AS AlterAufn, f.GebDatumPat, f.Geschlecht_Code, f.EwReg, f.EwSpei, f.EwFrueh, f.EwKhAw, f.Uebertragen";
      // Newest cases first; Id breaks ties between equal ErstelltAm values.
      return Suchen(auswahl, "EprdFall f LEFT JOIN Erfasser e ON e.Id = f.FkErfasser", StatusBedingung("f", statusFilter),
                    FallSuchFelder, such, "f.ErstelltAm DESC, f.Id", r => {
                      // PatName is built here as "Nachname, Vorname", or the last name alone when
                      // the first name is empty; this is the format that optPatName also matches.
                      var nachname = Text(r, "Nachname");
                      var vorname = Text(r, "Vorname");
                      return new FallZeileModel {
                        Id = Text(r, "Id"),
                        Status = Zahl(r, "Status"),
                        ErstelltAm = Datum(r, "ErstelltAm"),
                        AufnDatum = Datum(r, "AufnDatum"),
                        Erfasser = Text(r, "Erfasser"),
                        KhIntKennz = Text(r, "KhIntKennz"),
                        KKPat = Text(r, "KKPat"),
                        PatName = string.IsNullOrEmpty(vorname) ? nachname : nachname + ", " + vorname,
                        OPDatum = DatumN(r, "OPDatum"),
                        VNrPat = Text(r, "VNrPat"),
                        AlterAufn = Zahl(r, "AlterAufn"),
                        GebDatumPat = Datum(r, "GebDatumPat"),
                        Geschlecht_Code = Text(r, "Geschlecht_Code"),
                        EWReg = Zahl(r, "EwReg"),
                        EWSpei = Zahl(r, "EwSpei"),
                        EWFrueh = Zahl(r, "EwFrueh"),
                        EWKhAw = Zahl(r, "EwKhAw"),
                        Uebertragen = Zahl(r, "Uebertragen")
                      };
                    });
    }

    public SuchErgebnisModel<WiderrufZeileModel> GetWiderrufe(SuchModel such, string statusFilter) {
      // Newest first, with Id as the tiebreaker.
      return Suchen("w.*, e.Name AS Erfasser", "EprdWiderruf w LEFT JOIN Erfasser e ON e.Id = w.FkErfasser", StatusBedingung("w", statusFilter),
                    WiderrufSuchFelder, such, "w.ErstelltAm DESC, w.Id", r => new WiderrufZeileModel {
                      Id = Text(r, "Id"),
                      Status = Zahl(r, "Status"),
                      ErstelltAm = Datum(r, "ErstelltAm"),
                      Erfasser = Text(r, "Erfasser"),
                      KKPat = Text(r, "KKPat"),
                      VNrPat = Text(r, "VNrPat"),
                      GebDatumPat = Datum(r, "GebDatumPat"),
                      Geschlecht_Code = Text(r, "Geschlecht_Code"),
                      EWReg = Zahl(r, "EwReg"),
                      EWSpei = Zahl(r, "EwSpei"),
                      EWFrueh = Zahl(r, "EwFrueh"),
                      EWKhAw = Zahl(r, "EwKhAw")
                    });
    }

    public SuchErgebnisModel<SelbstAuskunftZeileModel> GetSelbstAuskuenfte(SuchModel such, string statusFilter) {
      // Id is read as a number here; equal ErstelltAm values are ordered by Id descending.
      return Suchen("s.*, e.Name AS Erfasser", "EprdSelbstAuskunft s LEFT JOIN Erfasser e ON e.Id = s.FkErfasser", StatusBedingung("s", statusFilter),
                    SelbstAuskunftSuchFelder, such, "s.ErstelltAm DESC, s.Id DESC", r => new SelbstAuskunftZeileModel {
                      Id = Zahl(r, "Id"),
                      Status = Zahl(r, "Status"),
                      ErstelltAm = Datum(r, "ErstelltAm"),
                      Erfasser = Text(r, "Erfasser"),
                      NamePat = Text(r, "NamePat"),
                      VNrPat = Text(r, "VNrPat"),
                      GebDatumPat = Datum(r, "GebDatumPat"),
                      Geschlecht_Code = Text(r, "Geschlecht_Code"),
                      AuftragsNr = Text(r, "AuftragsNr")
                    });
    }

    public SuchErgebnisModel<IntArtikelZeileModel> GetIntArtikel(SuchModel such) {
      // PrimIdent is the first ident in IsPrim-then-rowid order, the same choice
      // GetIntArtikelFuerId makes.
      var auswahl = "a.Id, a.ArtikelTyp_Code, a.Hersteller_Code, a.Bezeichnung, " +
                    SchluesselText("ArtikelTyp", "a.ArtikelTyp_Code") + " AS ArtikelTyp, " +
                    SchluesselText("Hersteller", "a.Hersteller_Code") + " AS Hersteller, " +
                    "(SELECT i.Ident FROM IntArtikelIdent i WHERE i.FkIntArtikel = a.Id ORDER BY i.IsPrim DESC, i.rowid LIMIT 1) AS PrimIdent";
      // null means no status condition; only the search filters restrict the rows.
      return Suchen(auswahl, "IntArtikel a", null, IntArtikelSuchFelder, such, "a.Bezeichnung, a.Id", r => new IntArtikelZeileModel {
        Id = Text(r, "Id"),
        ArtTypCode = Text(r, "ArtikelTyp_Code"),
        ArtikelTyp = Text(r, "ArtikelTyp"),
        HerstellerCode = Text(r, "Hersteller_Code"),
        Hersteller = Text(r, "Hersteller"),
        Bezeichnung = Text(r, "Bezeichnung"),
        PrimArtikelIdent = Text(r, "PrimIdent")
      });
    }

    public SuchErgebnisModel<ErfasserModel> GetErfasser(SuchModel such) {
      // The select list has no password, matching what LeseErfasser reads.
      return Suchen("e.Id, e.Name, e.Benutzer, e.Gesperrt", "Erfasser e", null, ErfasserSuchFelder, such, "e.Name, e.Benutzer", LeseErfasser);
    }

    public SuchErgebnisModel<OperateurModel> GetOperateure(SuchModel such) {
      // Id as the last sort key keeps equal names in a fixed order.
      return Suchen("o.*", "Operateur o", null, OperateurSuchFelder, such, "o.Nachname, o.Vorname, o.Id", LeseOperateur);
    }

    #endregion

    #region Filter

    /// <summary>
    /// Die Statusliste kommt als fester Text aus dem Service, z.B. "(1,2,4)"; andere Formen werden abgelehnt.
    /// </summary>
    private static string StatusBedingung(string alias, string statusFilter) {
      // Only digits, commas, spaces and outer parentheses pass, since the text goes into the SQL
      // as is. "(3, 6)" passes, "3,6" and "(3;6)" throw. A null filter makes Regex.IsMatch throw
      // ArgumentNullException.
      if (!Regex.IsMatch(statusFilter, @"^\(\s*\d+(\s*,\s*\d+)*\s*\)$")) {
        throw new ArgumentException("Ungültiger Statusfilter: " + statusFilter);
      }
      return alias + ".Status IN " + statusFilter;
    }

    /// <summary>
    /// The filter parameters are built once and serve both the COUNT and the page query; the page
    /// parameters are added only after the count.
    /// </summary>
    private SuchErgebnisModel<T> Suchen<T>(string auswahl, string von, string grundBedingung, Dictionary<string, SuchFeld> felder,
                                           SuchModel such, string sortierung, Func<IDataRecord, T> leser) {
      var parameter = new List<(string Name, object Wert)>();
      var bedingungen = new List<string>();
      if (grundBedingung != null) {
        bedingungen.Add(grundBedingung);
      }

      // Up to three field/value slots; their order only affects the numbering of the parameters.
      var filter = new[] {(such.SuchFeld1, such.SuchWert1), (such.SuchFeld2, such.SuchWert2), (such.SuchFeld3, such.SuchWert3)};
      foreach (var (feld, wert) in filter) {
        // A slot with an empty field or an empty value is ignored rather than rejected.
        if (string.IsNullOrWhiteSpace(feld) || string.IsNullOrWhiteSpace(wert)) {
          continue;
        }
        // A field name missing from this search's table throws instead of being ignored, so a name
        // valid for another search fails here.
        if (!felder.TryGetValue(feld, out var suchFeld)) {
          throw new ArgumentException("Unbekanntes Suchfeld: " + feld);
        }
        // The value is trimmed before the Umsetzung step and parsing.
        bedingungen.Add(Bedingung(suchFeld, wert.Trim(), parameter));
      }

      // With no condition at all, the WHERE clause is left out and every row is counted and paged.
      var where = bedingungen.Any() ? " WHERE " + string.Join(" AND ", bedingungen) : "";
      // The count uses the same FROM and WHERE without paging, so it is the total number of
      // matches, not the page size.
      var ergebnis = new SuchErgebnisModel<T> {
        AnzahlGefilterteZeilen = Convert.ToInt32(Wert("SELECT COUNT(*) FROM " + von + where, parameter.ToArray()))
      };

      parameter.Add(("@zeilen", such.ZeilenProSeite));
      // Page 3 with 20 rows gives offset (3 - 1) * 20 = 40; pages 0 or below are treated as page
      // 1, offset 0.
      parameter.Add(("@versatz", (Math.Max(1, such.AnzeigeSeite) - 1) * such.ZeilenProSeite));
      ergebnis.Zeilen = Lesen("SELECT " + auswahl + " FROM " + von + where + " ORDER BY " + sortierung + " LIMIT @zeilen OFFSET @versatz", leser, parameter.ToArray());
      return ergebnis;
    }

    private static string Bedingung(SuchFeld feld, string wert, List<(string Name, object Wert)> parameter) {
      // The rewrite runs first, so "m" in optGeschlecht becomes "1" before the LIKE pattern is
      // built.
      if (feld.Umsetzung != null) {
        wert = feld.Umsetzung(wert);
      }
      string bedingung;
      switch (feld.Art) {
        case FilterArt.Text: {
          // One parameter holds the pattern and every expression compares against it. A value
          // without '*' only matches the whole column value.
          var p = NeuerParameter(parameter, LikeMuster(wert));
          bedingung = string.Join(" OR ", feld.Ausdruecke.Select(a => a + " LIKE " + p + " ESCAPE '\\'"));
          break;
        }
        case FilterArt.Zahl: {
          // Only an optional sign and digits are accepted: "-3" passes, "3.5" and "3 Jahre" throw.
          if (!int.TryParse(wert, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out var zahl)) {
            throw new ArgumentException("Ungültige Zahl im Suchfeld: " + wert);
          }
          var p = NeuerParameter(parameter, zahl);
          bedingung = string.Join(" OR ", feld.Ausdruecke.Select(a => a + " = " + p));
          break;
        }
        case FilterArt.JaNein: {
          // The value becomes 0 or 1, and an unknown word throws before any SQL is built.
          var p = NeuerParameter(parameter, JaNeinWert(wert));
          bedingung = string.Join(" OR ", feld.Ausdruecke.Select(a => a + " = " + p));
          break;
        }
        default:
          // Date fields: each expression gets its own boundary parameters from DatumBedingung.
          bedingung = string.Join(" OR ", feld.Ausdruecke.Select(a => DatumBedingung(a, wert, parameter)));
          break;
      }
      // The brackets keep the ORs of one field from mixing with the ANDs between fields in Suchen.
      bedingung = "(" + bedingung + ")";
      // With a Rahmen the bracketed condition replaces {0}. Example: optArtNr "AB*" gives EXISTS
      // (... AND (a.ArtikelNr LIKE @p0 ESCAPE '\')) with @p0 = "AB%".
      return feld.Rahmen == null ? bedingung : string.Format(feld.Rahmen, bedingung);
    }

    private static string NeuerParameter(List<(string Name, object Wert)> parameter, object wert) {
      // Names come from the current list size, so @p0, @p1 ... stay unique as long as entries are
      // only appended.
      var name = "@p" + parameter.Count;
      parameter.Add((name, wert));
      return name;
    }

    /// <summary>
    /// '*' wird zu '%'; die LIKE-Sonderzeichen '%' und '_' gelten wörtlich.
    /// </summary>
    private static string LikeMuster(string wert) {
      // The backslash is escaped first; done later, it would double the escapes added for '%' and
      // '_'. Example: "10%_A*" becomes "10\%\_A%".
      return wert.Replace("\\", "\\\\").Replace("%", "\\%").Replace("_", "\\_").Replace("*", "%");
    }

    private static int JaNeinWert(string wert) {
      // Case does not matter: "TRUE", "T" and "W" all give 1.
      switch (wert.ToLowerInvariant()) {
        case "1":
        case "t":
        case "w":
        case "true":
          return 1;
        case "0":
        case "f":
        case "false":
          return 0;
        default:
          throw new ArgumentException("Ungültiger Ja/Nein-Wert im Suchfeld: " + wert);
      }
    }

    /// <summary>
    /// D (ganzer Tag bzw. genaue Sekunde), &lt;D, &lt;=D, &gt;D, &gt;=D oder D1-D2. Ein Datum ohne Uhrzeit
    /// steht für den ganzen Tag: &lt;= und Bereichsende schließen ihn ein.
    /// </summary>
    private static string DatumBedingung(string ausdruck, string wert, List<(string Name, object Wert)> parameter) {
      // Each boundary becomes its own parameter, a DatumFormat string, so the column is compared
      // with text in that format.
      string Grenze(DateTime d) => NeuerParameter(parameter, d.ToString(DatumFormat, CultureInfo.InvariantCulture));

      // "<=" and ">=" are tested before "<" and ">", since "<" is also a prefix of "<=".
      foreach (var op in new[] {"<=", ">=", "<", ">"}) {
        if (!wert.StartsWith(op, StringComparison.Ordinal)) {
          continue;
        }
        // The rest after the operator is trimmed and parsed; mitZeit tells whether a time was
        // given.
        var d = FilterDatum(wert.Substring(op.Length), out var mitZeit);
        if (mitZeit) {
          // With a time the operator is used as given, against that exact second.
          return ausdruck + " " + op + " " + Grenze(d);
        }
        // A bare date is the whole day. "<=05.03.2023" becomes < 06.03.2023 00:00:00;
        // ">05.03.2023" becomes >= 06.03.2023; "<" and ">=" use the day's start.
        switch (op) {
          case "<":
            return ausdruck + " < " + Grenze(d);
          case "<=":
            return ausdruck + " < " + Grenze(d.AddDays(1));
          case ">":
            return ausdruck + " >= " + Grenze(d.AddDays(1));
          default:
            return ausdruck + " >= " + Grenze(d);
        }
      }

      // The first '-' marks a range; the date formats contain none. A value starting with '-'
      // leaves an empty start, which FilterDatum rejects.
      var strich = wert.IndexOf('-');
      var von = FilterDatum(strich < 0 ? wert : wert.Substring(0, strich), out var vonMitZeit);
      if (strich < 0 && vonMitZeit) {
        // A single value with a time matches only that exact second.
        return ausdruck + " = " + Grenze(von);
      }
      // A single date without a time is handled as the range from that day to the same day.
      var bis = von;
      var bisMitZeit = false;
      if (strich >= 0) {
        bis = FilterDatum(wert.Substring(strich + 1), out bisMitZeit);
      }
      if (bisMitZeit) {
        // With an end time the end is included exactly: "01.01.2023-31.01.2023 12:00:00" ends with
        // <= 31.01.2023 12:00:00.
        return "(" + ausdruck + " >= " + Grenze(von) + " AND " + ausdruck + " <= " + Grenze(bis) + ")";
      }
      // A bare end date includes its whole day: "01.01.2023-31.01.2023" becomes >= 01.01.2023 AND
      // < 01.02.2023, and "05.03.2023" becomes the one day.
      return "(" + ausdruck + " >= " + Grenze(von) + " AND " + ausdruck + " < " + Grenze(bis.AddDays(1)) + ")";
    }

    private static DateTime FilterDatum(string text, out bool mitZeit) {
      text = text.Trim();
      // The form with a time is tried first; mitZeit stays false when only the date form matches.
      mitZeit = DateTime.TryParseExact(text, "dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out var d);
      if (mitZeit || DateTime.TryParseExact(text, "dd.MM.yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out d)) {
        return d;
      }
      // Neither exact form matched; the text is reported after trimming.
      throw new ArgumentException("Ungültiges Datum im Suchfeld: " + text);
    }

    #endregion
  }
}
