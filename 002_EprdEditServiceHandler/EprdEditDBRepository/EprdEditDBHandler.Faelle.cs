/*
 * Stores EPRD cases in EprdFall, with their operations in EprdOperation and their op articles in
 * EprdOPArtikel, and reads them back as one FallModel tree. GetFall loads the case row, then its
 * operations, then the articles of each operation. GetFallFuerKhIntKennz only picks an Id and
 * hands it to GetFall. InsertFall and UpdateFall run inside Atomar and write the child rows
 * through InsertOperationen, which sets ids and foreign keys on the models as it goes. FkErfasser
 * and ErstelltAm are written only by InsertFall, and the send fields only by InsertFall and
 * SetFallGesendet.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using EprdEditDBRepository.Models;

namespace EprdEditDBRepository
{
  /// <summary>
  /// EPRD-Fälle mit Operationen und OP-Artikeln.
  /// </summary>
  public partial class EprdEditDBHandler
  {
    /// <summary>
    /// Fall mit Operationen und Artikeln; null, wenn es ihn nicht gibt.
    /// </summary>
    public FallModel GetFall(string id) {
      // Lesen returns a list, so an unknown id gives an empty list and FirstOrDefault yields null;
      // the child queries are then skipped.
      var fall = Lesen("SELECT * FROM EprdFall WHERE Id = @id", LeseFall, ("@id", id)).FirstOrDefault();
      if (fall == null) {
        return null;
      }

      // Operations come sorted by OPNummer and, within the same number, by OPDatum, so a reloaded
      // case keeps a stable operation order.
      fall.Operationen = Lesen("SELECT * FROM EprdOperation WHERE FkEprdFall = @id ORDER BY OPNummer, OPDatum", LeseOperation, ("@id", id));
      foreach (var op in fall.Operationen) {
        // One extra query per operation; @id is now bound to the operation's Id, not the case Id.
        // Articles come in LfdNr order.
        op.OPArtikel = Lesen("SELECT * FROM EprdOPArtikel WHERE FkEprdOperation = @id ORDER BY LfdNr", LeseOPArtikel, ("@id", op.Id));
      }
      return fall;
    }

    /// <summary>
    /// Fall zum KH-internen Kennzeichen; ein nicht stornierter Fall (Status 7) hat Vorrang, dann der neueste. null, wenn keiner.
    /// </summary>
    public FallModel GetFallFuerKhIntKennz(string khIntKennz) {
      // The SQL expression (Status = 7) is 0 for every other status and 1 for status 7, so
      // ascending order puts non-cancelled cases first and ErstelltAm DESC then picks the newest.
      // Example: a status-7 case created yesterday and a status-3 case from last year both carry
      // the number; the status-3 case wins. The as-cast gives null when no row matches.
      var id = Wert("SELECT Id FROM EprdFall WHERE KhIntKennz = @nr ORDER BY (Status = 7), ErstelltAm DESC LIMIT 1", ("@nr", khIntKennz)) as string;
      // A second read by Id loads the full tree, so operations and articles are filled exactly as
      // in GetFall.
      return id == null ? null : GetFall(id);
    }

    /// <summary>
    /// Legt den Fall mit allen Operationen und Artikeln an (alle Felder wie übergeben).
    /// </summary>
    public int InsertFall(FallModel fall) {
      // The case row and all child rows are written inside one Atomar call; on success the result
      // is always 1.
      return Atomar(() => {
        // The id is stored back on the model before any insert, because InsertOperationen uses
        // fall.Id as the foreign key and the caller gets the id afterwards.
        fall.Id = IdOderNeu(fall.Id);
        // The shared FallParameter set is extended by the six columns that only an insert writes;
        // keeping them out of FallParameter is what stops UpdateFall from overwriting them.
        Ausfuehren("INSERT INTO EprdFall (Id, FkErfasser, Status, ErstelltAm, GeaendertAm, FreigegebenAm, GesendetAm, AufnDatum, SatzId, Version, " +
                   "KhIntKennz, KKPat, VNrPat, GebDatumPat, Geschlecht_Code, Titel, Vorname, Nachname, Strasse, PLZ, Ort, EwReg, EwSpei, " +
                   "EwFrueh, EwKhAw, Info, Valide, Active_Flag, Uebertragen, KoerperGroesse, KoerperGewicht) VALUES (@id, @erf, @status, " +
                   "@erstellt, @geaendert, @freigegeben, @gesendet, @aufn, @satz, @version, @khnr, @kk, @vnr, @geb, @geschl, @titel, " +
                   "@vorname, @nachname, @strasse, @plz, @ort, @ewreg, @ewspei, @ewfrueh, @ewkhaw, @info, @valide, @aktiv, @uebertr, " +
                   "@groesse, @gewicht)",
                   FallParameter(fall).Concat(new (string, object)[] {
                     ("@erf", fall.FkErfasser), ("@erstellt", fall.ErstelltAm), ("@gesendet", fall.GesendetAm), ("@satz", fall.SatzId),
                     ("@version", fall.Version), ("@uebertr", fall.Uebertragen)
                   }).ToArray());
        // This must follow the case insert, since each operation row refers to fall.Id.
        InsertOperationen(fall);
        return 1;
      });
    }

    /// <summary>
    /// Schreibt die Falldaten und ersetzt Operationen und Artikel. FkErfasser, ErstelltAm und die Sendedaten
    /// (GesendetAm, Uebertragen, SatzId, Version; siehe SetFallGesendet) bleiben. 0, wenn es den Fall nicht gibt.
    /// </summary>
    public int UpdateFall(FallModel fall) {
      return Atomar(() => {
        // rc is the number of case rows changed by the UPDATE, which keys on Id.
        var rc = Ausfuehren("UPDATE EprdFall SET Status = @status, GeaendertAm = @geaendert, FreigegebenAm = @freigegeben, AufnDatum = @aufn, " +
                            "KhIntKennz = @khnr, KKPat = @kk, VNrPat = @vnr, GebDatumPat = @geb, Geschlecht_Code = @geschl, Titel = @titel, " +
                            "Vorname = @vorname, Nachname = @nachname, Strasse = @strasse, PLZ = @plz, Ort = @ort, EwReg = @ewreg, " +
                            "EwSpei = @ewspei, EwFrueh = @ewfrueh, EwKhAw = @ewkhaw, Info = @info, Valide = @valide, Active_Flag = @aktiv, " +
                            "KoerperGroesse = @groesse, KoerperGewicht = @gewicht WHERE Id = @id", FallParameter(fall));
        // With no matching case the method stops before touching operations, so no operation rows
        // are written for an id that has no case.
        if (rc == 0) {
          return 0;
        }
        // Operations are replaced as a whole: all rows of the case are deleted here and rebuilt
        // from fall.Operationen. An operation missing from the model is therefore gone after the
        // update.
        Ausfuehren("DELETE FROM EprdOperation WHERE FkEprdFall = @id", ("@id", fall.Id));
        InsertOperationen(fall);
        // Returns the case row count, not the number of operations written.
        return rc;
      });
    }

    /// <summary>
    /// Löscht den Fall mit Operationen und Artikeln.
    /// </summary>
    public int DeleteFall(string id) {
      // Only the EprdFall row is deleted here; this method issues no statement for EprdOperation
      // or EprdOPArtikel.
      return Ausfuehren("DELETE FROM EprdFall WHERE Id = @id", ("@id", id));
    }

    /// <summary>
    /// Writes only Status; GeaendertAm and the other fields stay as they are. Returns 0 for an
    /// unknown id.
    /// </summary>
    public int SetFallStatus(string id, int status) {
      return Ausfuehren("UPDATE EprdFall SET Status = @status WHERE Id = @id", ("@status", status), ("@id", id));
    }

    /// <summary>
    /// Ergebnis einer Übertragung an das Register.
    /// </summary>
    public int SetFallGesendet(string id, int status, DateTime? gesendetAm, int uebertragen, string satzId, int version) {
      // Writes exactly the send fields that UpdateFall leaves alone, together with the new status.
      return Ausfuehren("UPDATE EprdFall SET Status = @status, GesendetAm = @gesendet, Uebertragen = @uebertr, SatzId = @satz, " +
                        "Version = @version WHERE Id = @id",
                        ("@status", status), ("@gesendet", gesendetAm), ("@uebertr", uebertragen), ("@satz", satzId),
                        ("@version", version), ("@id", id));
    }

    /// <summary>
    /// Sperrt den Fall (Status 8).
    /// </summary>
    public void LockEprdCase(string id) {
      // The row count from SetFallStatus is dropped, so locking an unknown id passes silently.
      SetFallStatus(id, 8);
    }

    /// <summary>
    /// Ids der Fälle, die zu übertragen sind (Status 3 freigegeben, 6 Übertragungsfehler), älteste zuerst.
    /// </summary>
    public List<string> GetFallIdsZurUebertragung() {
      // Id is the second sort key, so cases with the same ErstelltAm still come out in a fixed
      // order.
      return Lesen("SELECT Id FROM EprdFall WHERE Status IN (3, 6) ORDER BY ErstelltAm, Id", r => Text(r, "Id"));
    }

    /// <summary>
    /// Parameters shared by InsertFall and UpdateFall: 25 pairs, all keyed to fields both
    /// statements write. The insert adds its six extra pairs on top.
    /// </summary>
    private static (string, object)[] FallParameter(FallModel fall) {
      return new (string, object)[] {
        ("@id", fall.Id), ("@status", fall.Status), ("@geaendert", fall.GeaendertAm), ("@freigegeben", fall.FreigegebenAm),
        ("@aufn", fall.AufnDatum), ("@khnr", fall.KhIntKennz), ("@kk", fall.KKPat), ("@vnr", fall.VNrPat), ("@geb", fall.GebDatumPat),
        ("@geschl", fall.Geschlecht_Code), ("@titel", fall.Titel), ("@vorname", fall.Vorname), ("@nachname", fall.Nachname),
        ("@strasse", fall.Strasse), ("@plz", fall.PLZ), ("@ort", fall.Ort), ("@ewreg", fall.EwReg), ("@ewspei", fall.EwSpei),
        ("@ewfrueh", fall.EwFrueh), ("@ewkhaw", fall.EwKhAw), ("@info", fall.Info), ("@valide", fall.Valide),
        ("@aktiv", fall.Active_Flag), ("@groesse", fall.KoerperGroesse), ("@gewicht", fall.KoerperGewicht)
      };
    }

    /// <summary>
    /// Writes every operation of the case and, after each one, its articles. It has no Atomar of
    /// its own; both callers run it inside theirs.
    /// </summary>
    private void InsertOperationen(FallModel fall) {
      foreach (var op in fall.Operationen) {
        // Each operation gets its id and case key on the model first, so the articles below can
        // point at op.Id and the caller sees the final keys.
        op.Id = IdOderNeu(op.Id);
        op.FkEprdFall = fall.Id;
        Ausfuehren("INSERT INTO EprdOperation (Id, FkEprdFall, OPNummer, OPDatum, Gelenk_Code, Seite_Code, ArtEingriff_Code, VorOP_Code, " +
                   "Wechselgrund_Code, ZweiZeitWechsel, ArztTitel, ArztVorname, ArztNachname, Freitext, ASA_Code, QualImp_Code, " +
                   "EndoCert_Code) VALUES (@id, @fall, @nr, @datum, @gelenk, @seite, @art, @vorop, @wechsel, @zweizeit, @titel, " +
                   "@vorname, @nachname, @freitext, @asa, @qualimp, @endocert)",
                   ("@id", op.Id), ("@fall", op.FkEprdFall), ("@nr", op.OPNummer), ("@datum", op.OPDatum), ("@gelenk", op.Gelenk_Code),
                   ("@seite", op.Seite_Code), ("@art", op.ArtEingriff_Code), ("@vorop", op.VorOP_Code), ("@wechsel", op.Wechselgrund_Code),
                   ("@zweizeit", op.ZweiZeitWechsel), ("@titel", op.ArztTitel), ("@vorname", op.ArztVorname),
                   ("@nachname", op.ArztNachname), ("@freitext", op.Freitext), ("@asa", op.ASA_Code), ("@qualimp", op.QualImp_Code),
                   ("@endocert", op.EndoCert_Code));

        // Articles are inserted right after their operation row, because their FkEprdOperation
        // refers to it.
        foreach (var art in op.OPArtikel) {
          art.Id = IdOderNeu(art.Id);
          art.FkEprdOperation = op.Id;
          Ausfuehren("INSERT INTO EprdOPArtikel (Id, FkEprdOperation, LfdNr, ArtikelNr, ArtikelTyp_Code, Hersteller_Code, Bezeichnung, " +
                     "Charge, Menge, Einheit_Code, SerienNr) VALUES (@id, @op, @lfd, @nr, @typ, @hersteller, @bez, @charge, @menge, " +
                     "@einheit, @serie)",
                     ("@id", art.Id), ("@op", art.FkEprdOperation), ("@lfd", art.LfdNr), ("@nr", art.ArtikelNr),
                     ("@typ", art.ArtikelTyp_Code), ("@hersteller", art.Hersteller_Code), ("@bez", art.Bezeichnung),
                     ("@charge", art.Charge), ("@menge", art.Menge), ("@einheit", art.Einheit_Code), ("@serie", art.SerienNr));
        }
      }
    }

    /// <summary>
    /// Maps one EprdFall row to a FallModel, column by column; the column names must match those
    /// InsertFall writes. Operations are filled in later by GetFall.
    /// </summary>
    private static FallModel LeseFall(IDataRecord r) {
      return new FallModel {
        Id = Text(r, "Id"),
        FkErfasser = Text(r, "FkErfasser"),
        Status = Zahl(r, "Status"),
        ErstelltAm = Datum(r, "ErstelltAm"),
        GeaendertAm = DatumN(r, "GeaendertAm"),
        FreigegebenAm = DatumN(r, "FreigegebenAm"),
        GesendetAm = DatumN(r, "GesendetAm"),
        AufnDatum = Datum(r, "AufnDatum"),
        SatzId = Text(r, "SatzId"),
        Version = Zahl(r, "Version"),
        KhIntKennz = Text(r, "KhIntKennz"),
        KKPat = Text(r, "KKPat"),
        VNrPat = Text(r, "VNrPat"),
        GebDatumPat = Datum(r, "GebDatumPat"),
        Geschlecht_Code = Text(r, "Geschlecht_Code"),
        Titel = Text(r, "Titel"),
        Vorname = Text(r, "Vorname"),
        Nachname = Text(r, "Nachname"),
        Strasse = Text(r, "Strasse"),
        PLZ = Text(r, "PLZ"),
        Ort = Text(r, "Ort"),
        EwReg = Zahl(r, "EwReg"),
        EwSpei = Zahl(r, "EwSpei"),
        EwFrueh = Zahl(r, "EwFrueh"),
        EwKhAw = ZahlN(r, "EwKhAw"),
        Info = Text(r, "Info"),
        Valide = ZahlN(r, "Valide"),
        Active_Flag = ZahlN(r, "Active_Flag"),
        Uebertragen = ZahlN(r, "Uebertragen"),
        KoerperGroesse = ZahlN(r, "KoerperGroesse"),
        KoerperGewicht = ZahlN(r, "KoerperGewicht")
      };
    }

    /// <summary>
    /// Maps one EprdOperation row; OPArtikel stays unset here and is filled by GetFall.
    /// </summary>
    private static OperationModel LeseOperation(IDataRecord r) {
      return new OperationModel {
        Id = Text(r, "Id"),
        FkEprdFall = Text(r, "FkEprdFall"),
        OPNummer = Zahl(r, "OPNummer"),
        OPDatum = Datum(r, "OPDatum"),
        Gelenk_Code = Text(r, "Gelenk_Code"),
        Seite_Code = Text(r, "Seite_Code"),
        ArtEingriff_Code = Text(r, "ArtEingriff_Code"),
        VorOP_Code = Text(r, "VorOP_Code"),
        Wechselgrund_Code = Text(r, "Wechselgrund_Code"),
        ZweiZeitWechsel = ZahlN(r, "ZweiZeitWechsel"),
        ArztTitel = Text(r, "ArztTitel"),
        ArztVorname = Text(r, "ArztVorname"),
        ArztNachname = Text(r, "ArztNachname"),
        Freitext = Text(r, "Freitext"),
        ASA_Code = Text(r, "ASA_Code"),
        QualImp_Code = Text(r, "QualImp_Code"),
        EndoCert_Code = Text(r, "EndoCert_Code")
      };
    }

    /// <summary>
    /// Menge is the only column read with Dezimal; every other column is text or an integer.
    /// </summary>
    private static OPArtikelModel LeseOPArtikel(IDataRecord r) {
      return new OPArtikelModel {
        Id = Text(r, "Id"),
        FkEprdOperation = Text(r, "FkEprdOperation"),
        LfdNr = Zahl(r, "LfdNr"),
        ArtikelNr = Text(r, "ArtikelNr"),
        ArtikelTyp_Code = Text(r, "ArtikelTyp_Code"),
        Hersteller_Code = Text(r, "Hersteller_Code"),
        Bezeichnung = Text(r, "Bezeichnung"),
        Charge = Text(r, "Charge"),
        Menge = Dezimal(r, "Menge"),
        Einheit_Code = Text(r, "Einheit_Code"),
        SerienNr = Text(r, "SerienNr")
      };
    }
  }
}
