/*
 * Reads and writes the reference data next to the cases: key tables with their values, users
 * (Erfasser) with roles, surgeons (Operateur), the Mandant row and internal articles with their
 * idents. Records with child rows (users with roles, articles with idents) are inserted and
 * updated inside Atomar: the parent row first, then the child rows. On update, the child rows are
 * deleted and rewritten only when the parent update changed a row. Readers such as LeseErfasser
 * and LeseOperateur are also used by the paged searches in the same class. The password hash is
 * selected only by GetErfasserFuerBenutzer.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using EprdEditDBRepository.Models;

namespace EprdEditDBRepository
{
  /// <summary>
  /// Schlüsseltabellen, Benutzer (Erfasser), Operateure, Mandant und interne Artikel.
  /// </summary>
  public partial class EprdEditDBHandler
  {
    #region Schlüssel

    /// <summary>
    /// Schlüsseltabelle mit ihren Werten; name null oder leer = alle Tabellen.
    /// </summary>
    public List<SchluesselModel> GetSchluessel(string name) {
      // The reader fills only Id and Name; the values are attached per key table in the loop
      // below.
      Func<IDataRecord, SchluesselModel> leser = r => new SchluesselModel {Id = Text(r, "Id"), Name = Text(r, "Name")};
      // A null or empty name returns every key table sorted by name. Otherwise only tables with
      // exactly that name are returned, so the list can be empty.
      var schluessel = string.IsNullOrEmpty(name)
                         ? Lesen("SELECT Id, Name FROM Schluessel ORDER BY Name", leser)
                         : Lesen("SELECT Id, Name FROM Schluessel WHERE Name = @name", leser, ("@name", name));
      // One query per key table. Sorting by length first also affects non-numeric codes: "Z" comes
      // before "AB".
      foreach (var s in schluessel) {
        // Numerische Codes in Zahlenfolge ("2" vor "10")
        s.SchluesselWerte = Lesen("SELECT * FROM SchluesselWert WHERE FkSchluessel = @id ORDER BY length(Code), Code",
                                  r => new SchluesselWertModel {
                                    Id = Text(r, "Id"),
                                    FkSchluessel = Text(r, "FkSchluessel"),
                                    Code = Text(r, "Code"),
                                    Bezeichnung = Text(r, "Bezeichnung")
                                  }, ("@id", s.Id));
      }
      return schluessel;
    }

    /// <summary>
    /// Each call creates a new row with a fresh id from NeueId. No check is made for an existing
    /// code in the same key table.
    /// </summary>
    public void AddSchluesselWert(string schluesselId, string code, string bezeichnung) {
      Ausfuehren("INSERT INTO SchluesselWert (Id, FkSchluessel, Code, Bezeichnung) VALUES (@id, @fk, @code, @bez)",
                 ("@id", NeueId()), ("@fk", schluesselId), ("@code", code), ("@bez", bezeichnung));
    }

    #endregion

    #region Erfasser

    /// <summary>
    /// Alle Benutzer, auch gesperrte (ohne Passwort und Rollen).
    /// </summary>
    public List<ErfasserModel> GetAlleErfasser() {
      // The password is neither selected nor read by LeseErfasser, so Passwort stays unset in
      // these models, and Rollen is not filled.
      return Lesen("SELECT Id, Name, Benutzer, Gesperrt FROM Erfasser ORDER BY Name, Benutzer", LeseErfasser);
    }

    /// <summary>
    /// Benutzer zum Anmeldenamen mit Passwort-Hash und Rollen; null, wenn unbekannt.
    /// </summary>
    public ErfasserModel GetErfasserFuerBenutzer(string benutzer) {
      // The login name is passed as the @wert parameter, while the condition text itself is fixed.
      return ErfasserMitRollen("Benutzer = @wert", benutzer);
    }

    /// <summary>
    /// Legt den Benutzer an; Passwort wird gespeichert wie übergeben (Hash), Rollen-Schlüssel sind Rollen-Codes.
    /// </summary>
    public int InsertErfasser(ErfasserModel erfasser) {
      // The user row and its role rows are written in one Atomar call; the result is always 1.
      return Atomar(() => {
        erfasser.Id = IdOderNeu(erfasser.Id);
        Ausfuehren("INSERT INTO Erfasser (Id, Name, Benutzer, Passwort, Gesperrt) VALUES (@id, @name, @benutzer, @pwd, @gesperrt)",
                   ("@id", erfasser.Id), ("@name", erfasser.Name), ("@benutzer", erfasser.Benutzer), ("@pwd", erfasser.Passwort),
                   ("@gesperrt", erfasser.Gesperrt));
        // Roles are written after the user row and use the id that IdOderNeu just set on the
        // model.
        SchreibeRollen(erfasser);
        return 1;
      });
    }

    /// <summary>
    /// Schreibt den Benutzer und ersetzt seine Rollen. 0, wenn es ihn nicht gibt.
    /// </summary>
    public int UpdateErfasser(ErfasserModel erfasser) {
      return Atomar(() => {
        // Passwort is written as given, so the caller has to supply the stored hash even when only
        // other fields change; a model from GetAlleErfasser carries no password.
        var rc = Ausfuehren("UPDATE Erfasser SET Name = @name, Benutzer = @benutzer, Passwort = @pwd, Gesperrt = @gesperrt WHERE Id = @id",
                            ("@id", erfasser.Id), ("@name", erfasser.Name), ("@benutzer", erfasser.Benutzer), ("@pwd", erfasser.Passwort),
                            ("@gesperrt", erfasser.Gesperrt));
        // Roles are replaced only when the user exists; with rc 0 the ErfasserRolle rows are left
        // untouched.
        if (rc > 0) {
          Ausfuehren("DELETE FROM ErfasserRolle WHERE FkErfasser = @id", ("@id", erfasser.Id));
          SchreibeRollen(erfasser);
        }
        return rc;
      });
    }

    /// <summary>
    /// Deletes without calling ErfasserWirdVerwendet; SperreErfasser is the method that keeps the
    /// row.
    /// </summary>
    public int DeleteErfasser(string id) {
      return Ausfuehren("DELETE FROM Erfasser WHERE Id = @id", ("@id", id));
    }

    /// <summary>
    /// true, wenn ein Fall, Widerruf oder eine Selbstauskunft den Benutzer als Erfasser hat.
    /// </summary>
    public bool ErfasserWirdVerwendet(string id) {
      // The three EXISTS tests combined with OR give one integer, 0 or 1. Only a long other than 0
      // counts as used; any other result type gives false.
      return Wert("SELECT EXISTS (SELECT 1 FROM EprdFall WHERE FkErfasser = @id) OR EXISTS (SELECT 1 FROM EprdWiderruf WHERE FkErfasser = @id) " +
                  "OR EXISTS (SELECT 1 FROM EprdSelbstAuskunft WHERE FkErfasser = @id)", ("@id", id)) is long n && n != 0;
    }

    public int SperreErfasser(string id) {
      // Only sets Gesperrt to 1; name, login, password and roles stay. Returns 0 for an unknown
      // id.
      return Ausfuehren("UPDATE Erfasser SET Gesperrt = 1 WHERE Id = @id", ("@id", id));
    }

    private ErfasserModel ErfasserMitRollen(string bedingung, string wert) {
      // The condition text is spliced into the SQL, and the only caller passes a fixed condition
      // that uses @wert. Unlike LeseErfasser, this reader also takes the password hash.
      var erfasser = Lesen("SELECT * FROM Erfasser WHERE " + bedingung, r => {
        var e = LeseErfasser(r);
        e.Passwort = Text(r, "Passwort");
        return e;
      }, ("@wert", wert)).FirstOrDefault();
      if (erfasser == null) {
        return null;
      }
      // The inner join drops role assignments whose code has no Rolle row. Each remaining role
      // comes with its Bezeichnung, ordered by code.
      var rollen = Lesen("SELECT r.Code, r.Bezeichnung FROM ErfasserRolle er JOIN Rolle r ON r.Code = er.RolleCode " +
                         "WHERE er.FkErfasser = @id ORDER BY r.Code", r => (Code: Text(r, "Code"), Name: Text(r, "Bezeichnung")),
                         ("@id", erfasser.Id));
      foreach (var rolle in rollen) {
        // Rollen is filled with code as key and Bezeichnung as value.
        erfasser.Rollen.Add(rolle.Code, rolle.Name);
      }
      return erfasser;
    }

    private void SchreibeRollen(ErfasserModel erfasser) {
      // Only the keys (role codes) are written; the names in the values are not stored.
      foreach (var code in erfasser.Rollen.Keys) {
        Ausfuehren("INSERT INTO ErfasserRolle (FkErfasser, RolleCode) VALUES (@id, @code)", ("@id", erfasser.Id), ("@code", code));
      }
    }

    /// <summary>
    /// Reads only Id, Name, Benutzer and Gesperrt. It is also the row reader of GetErfasser in the
    /// search.
    /// </summary>
    private static ErfasserModel LeseErfasser(IDataRecord r) {
      return new ErfasserModel {
        Id = Text(r, "Id"),
        Name = Text(r, "Name"),
        Benutzer = Text(r, "Benutzer"),
        Gesperrt = Zahl(r, "Gesperrt")
      };
    }

    #endregion

    #region Operateure

    public List<OperateurModel> GetAlleOperateure() {
      // Id as the last sort key keeps surgeons with the same name in a fixed order.
      return Lesen("SELECT * FROM Operateur ORDER BY Nachname, Vorname, Id", LeseOperateur);
    }

    public OperateurModel GetOperateurFuerId(string id) {
      // Returns null when no row has this id.
      return Lesen("SELECT * FROM Operateur WHERE Id = @id", LeseOperateur, ("@id", id)).FirstOrDefault();
    }

    public int InsertOperateur(OperateurModel operateur) {
      // The id is set on the model before the insert, so the caller sees the id that was used.
      operateur.Id = IdOderNeu(operateur.Id);
      return Ausfuehren("INSERT INTO Operateur (Id, Titel, Vorname, Nachname) VALUES (@id, @titel, @vorname, @nachname)",
                        OperateurParameter(operateur));
    }

    public int UpdateOperateur(OperateurModel operateur) {
      // Writes by Id; returns 0 when no surgeon has this id.
      return Ausfuehren("UPDATE Operateur SET Titel = @titel, Vorname = @vorname, Nachname = @nachname WHERE Id = @id",
                        OperateurParameter(operateur));
    }

    /// <summary>
    /// Löscht den Operateur; Operationen behalten die übernommenen Namen.
    /// </summary>
    public int DeleteOperateur(string id) {
      // Only the Operateur row is affected; names already copied into operations (ArztTitel,
      // ArztVorname, ArztNachname) are separate columns.
      return Ausfuehren("DELETE FROM Operateur WHERE Id = @id", ("@id", id));
    }

    /// <summary>
    /// The same four parameters serve both insert and update.
    /// </summary>
    private static (string, object)[] OperateurParameter(OperateurModel operateur) {
      return new (string, object)[] {
        ("@id", operateur.Id), ("@titel", operateur.Titel), ("@vorname", operateur.Vorname), ("@nachname", operateur.Nachname)
      };
    }

    /// <summary>
    /// Also the row reader of GetOperateure in the search.
    /// </summary>
    private static OperateurModel LeseOperateur(IDataRecord r) {
      return new OperateurModel {
        Id = Text(r, "Id"),
        Titel = Text(r, "Titel"),
        Vorname = Text(r, "Vorname"),
        Nachname = Text(r, "Nachname")
      };
    }

    #endregion

    #region Mandant

    /// <summary>
    /// Die Mandantenzeile; null, wenn noch keine angelegt ist.
    /// </summary>
    public MandantDatenModel GetMandant() {
      // LIMIT 1 without ORDER BY: if several Mandant rows exist, which one is returned is not
      // fixed.
      return Lesen("SELECT * FROM Mandant LIMIT 1", r => new MandantDatenModel {
        Id = Text(r, "Id"),
        MandantNr = Text(r, "MandantNr"),
        MandantName = Text(r, "MandantName"),
        LizenzSchluessel = Text(r, "LizenzSchluessel"),
        IkNr = Text(r, "IkNr"),
        Standort = Text(r, "Standort"),
        BsNr = Zahl(r, "BsNr")
      }).FirstOrDefault();
    }

    public int InsertMandant(MandantDatenModel mandant) {
      // The id is set on the model before the insert, so the caller sees the id that was used.
      mandant.Id = IdOderNeu(mandant.Id);
      return Ausfuehren("INSERT INTO Mandant (Id, MandantNr, MandantName, LizenzSchluessel, IkNr, Standort, BsNr) " +
                        "VALUES (@id, @nr, @name, @lizenz, @ik, @standort, @bsnr)", MandantParameter(mandant));
    }

    /// <summary>
    /// Schreibt die (einzige) Mandantenzeile, deren Id bleibt. 0, wenn es keine gibt.
    /// </summary>
    public int UpdateMandant(MandantDatenModel mandant) {
      // There is no WHERE clause, so every row in Mandant gets these values; with an empty table
      // the result is 0.
      return Ausfuehren("UPDATE Mandant SET MandantNr = @nr, MandantName = @name, LizenzSchluessel = @lizenz, IkNr = @ik, " +
                        "Standort = @standort, BsNr = @bsnr", MandantParameter(mandant));
    }

    private static (string, object)[] MandantParameter(MandantDatenModel mandant) {
      return new (string, object)[] {
        ("@id", mandant.Id), ("@nr", mandant.MandantNr), ("@name", mandant.MandantName), ("@lizenz", mandant.LizenzSchluessel),
        ("@ik", mandant.IkNr), ("@standort", mandant.Standort), ("@bsnr", mandant.BsNr)
      };
    }

    #endregion

    #region Interne Artikel

    /// <summary>
    /// Interne Artikel, die den Ident refNr haben.
    /// </summary>
    public List<IntArtikelModel> FindIntArtikel(string refNr) {
      // DISTINCT lists an article once even when several of its idents equal refNr. Each id is
      // then loaded in full (article plus idents), and ids that no longer resolve are dropped.
      var ids = Lesen("SELECT DISTINCT FkIntArtikel FROM IntArtikelIdent WHERE Ident = @nr", r => Text(r, "FkIntArtikel"), ("@nr", refNr));
      return ids.Select(GetIntArtikelFuerId).Where(a => a != null).ToList();
    }

    /// <summary>
    /// Artikel mit Idents (primärer zuerst) und den Texten von Artikeltyp und Hersteller; null, wenn unbekannt.
    /// </summary>
    public IntArtikelModel GetIntArtikelFuerId(string id) {
      // The two SchluesselText subselects turn the codes into key texts; a code with no key value
      // gives a null text.
      var artikel = Lesen("SELECT a.*, " + SchluesselText("ArtikelTyp", "a.ArtikelTyp_Code") + " AS ArtikelTyp, " +
                          SchluesselText("Hersteller", "a.Hersteller_Code") + " AS Hersteller FROM IntArtikel a WHERE a.Id = @id",
                          r => new IntArtikelModel {
                            Id = Text(r, "Id"),
                            ArtikelTyp_Code = Text(r, "ArtikelTyp_Code"),
                            ArtikelTyp = Text(r, "ArtikelTyp"),
                            Hersteller_Code = Text(r, "Hersteller_Code"),
                            Hersteller = Text(r, "Hersteller"),
                            Bezeichnung = Text(r, "Bezeichnung")
                          }, ("@id", id)).FirstOrDefault();
      if (artikel != null) {
        // Primary idents come first, then the rest in insertion order (rowid); the same order
        // picks PrimIdent in GetIntArtikel.
        artikel.Idents = Lesen("SELECT Ident, IsPrim FROM IntArtikelIdent WHERE FkIntArtikel = @id ORDER BY IsPrim DESC, rowid",
                               r => new IntArtikelIdentModel {Ident = Text(r, "Ident"), IsPrim = Zahl(r, "IsPrim")}, ("@id", id));
      }
      return artikel;
    }

    public int InsertIntArtikel(IntArtikelModel artikel) {
      // The article row and its idents are written in one Atomar call; the result is always 1.
      return Atomar(() => {
        artikel.Id = IdOderNeu(artikel.Id);
        Ausfuehren("INSERT INTO IntArtikel (Id, ArtikelTyp_Code, Hersteller_Code, Bezeichnung) VALUES (@id, @typ, @hersteller, @bez)",
                   IntArtikelParameter(artikel));
        // Idents are written after the article row, using the id that IdOderNeu just set on the
        // model.
        SchreibeIdents(artikel);
        return 1;
      });
    }

    /// <summary>
    /// Schreibt den Artikel und ersetzt seine Idents. 0, wenn es ihn nicht gibt.
    /// </summary>
    public int UpdateIntArtikel(IntArtikelModel artikel) {
      return Atomar(() => {
        // Idents are replaced only when the article row exists; with rc 0 nothing else is written.
        var rc = Ausfuehren("UPDATE IntArtikel SET ArtikelTyp_Code = @typ, Hersteller_Code = @hersteller, Bezeichnung = @bez WHERE Id = @id",
                            IntArtikelParameter(artikel));
        if (rc > 0) {
          Ausfuehren("DELETE FROM IntArtikelIdent WHERE FkIntArtikel = @id", ("@id", artikel.Id));
          SchreibeIdents(artikel);
        }
        return rc;
      });
    }

    public int DeleteIntArtikel(string id) {
      // Only the IntArtikel row is deleted by this statement.
      return Ausfuehren("DELETE FROM IntArtikel WHERE Id = @id", ("@id", id));
    }

    /// <summary>
    /// true, wenn ein interner Artikel einen der Idents hat (und den Hersteller, falls herstellerCode angegeben).
    /// </summary>
    public bool IntArtikelExists(string[] idents, string herstellerCode) {
      // An empty ident list matches nothing, so no query is sent.
      if (idents == null || idents.Length == 0) {
        return false;
      }
      // One parameter per ident. Example: idents {"A","B"} with herstellerCode "H1" give "i.Ident
      // IN (@i0, @i1) AND a.Hersteller_Code = @hersteller".
      var parameter = idents.Select((ident, i) => ("@i" + i, (object)ident)).ToList();
      var sql = "SELECT EXISTS (SELECT 1 FROM IntArtikelIdent i JOIN IntArtikel a ON a.Id = i.FkIntArtikel WHERE i.Ident IN (" +
                string.Join(", ", parameter.Select(p => p.Item1)) + ")";
      if (!string.IsNullOrEmpty(herstellerCode)) {
        sql += " AND a.Hersteller_Code = @hersteller";
        parameter.Add(("@hersteller", herstellerCode));
      }
      // The closing parenthesis of EXISTS is added only here, after the optional maker condition.
      // Only a long other than 0 counts as found.
      return Wert(sql + ")", parameter.ToArray()) is long n && n != 0;
    }

    /// <summary>
    /// The same four parameters serve both insert and update.
    /// </summary>
    private static (string, object)[] IntArtikelParameter(IntArtikelModel artikel) {
      return new (string, object)[] {
        ("@id", artikel.Id), ("@typ", artikel.ArtikelTyp_Code), ("@hersteller", artikel.Hersteller_Code), ("@bez", artikel.Bezeichnung)
      };
    }

    /// <summary>
    /// IsPrim is written as given, with no check on how many idents are marked primary.
    /// </summary>
    private void SchreibeIdents(IntArtikelModel artikel) {
      foreach (var ident in artikel.Idents) {
        Ausfuehren("INSERT INTO IntArtikelIdent (FkIntArtikel, Ident, IsPrim) VALUES (@id, @ident, @prim)",
                   ("@id", artikel.Id), ("@ident", ident.Ident), ("@prim", ident.IsPrim));
      }
    }

    #endregion
  }
}
