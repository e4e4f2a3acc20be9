/*
 * Reads and writes revocation records (EprdWiderruf) and self-information requests
 * (EprdSelbstAuskunft) through the shared helpers Lesen, Ausfuehren and Wert, so every call needs
 * the connection and transaction opened by OpenDB. Widerruf ids are GUID strings made in code,
 * while SelbstAuskunft ids are integers assigned by SQLite and read back right after the insert.
 * The update methods skip the creator and creation time, and after the insert only the
 * Set...Gesendet methods change GesendetAm. Write methods return the ExecuteNonQuery row count, so
 * 0 means no row had that id.
 */
using System;
using System.Linq;
using EprdEditDBRepository.Models;

namespace EprdEditDBRepository
{
  /// <summary>
  /// Widerrufe und Selbstauskünfte.
  /// </summary>
  public partial class EprdEditDBHandler
  {
    #region Widerrufe

    /// <summary>
    /// Returns null when no row matches, because FirstOrDefault runs on an empty list; NULL integer
    /// columns become 0 and NULL non-nullable dates become DateTime.MinValue through Zahl and
    /// Datum.
    /// </summary>
    public WiderrufModel GetWiderruf(string id) {
      return Lesen("SELECT * FROM EprdWiderruf WHERE Id = @id", r => new WiderrufModel {
        Id = Text(r, "Id"),
        FkErfasser = Text(r, "FkErfasser"),
        Status = Zahl(r, "Status"),
        ErstelltAm = Datum(r, "ErstelltAm"),
        GeaendertAm = DatumN(r, "GeaendertAm"),
        FreigegebenAm = DatumN(r, "FreigegebenAm"),
        GesendetAm = DatumN(r, "GesendetAm"),
        KKPat = Text(r, "KKPat"),
        VNrPat = Text(r, "VNrPat"),
        GebDatumPat = Datum(r, "GebDatumPat"),
        Geschlecht_Code = Text(r, "Geschlecht_Code"),
        EwReg = Zahl(r, "EwReg"),
        EwSpei = Zahl(r, "EwSpei"),
        EwFrueh = Zahl(r, "EwFrueh"),
        EwKhAw = Zahl(r, "EwKhAw")
      }, ("@id", id)).FirstOrDefault();
    }

    public int InsertWiderruf(WiderrufModel widerruf) {
      // Keeps a caller-supplied id and makes a new GUID only for null or empty, writing it back
      // into the model so the caller knows the key of the new row.
      widerruf.Id = IdOderNeu(widerruf.Id);
      return Ausfuehren("INSERT INTO EprdWiderruf (Id, FkErfasser, Status, ErstelltAm, GeaendertAm, FreigegebenAm, GesendetAm, KKPat, " +
                        "VNrPat, GebDatumPat, Geschlecht_Code, EwReg, EwSpei, EwFrueh, EwKhAw) VALUES (@id, @erf, @status, @erstellt, " +
                        "@geaendert, @freigegeben, @gesendet, @kk, @vnr, @geb, @geschl, @ewreg, @ewspei, @ewfrueh, @ewkhaw)",
                        WiderrufParameter(widerruf));
    }

    /// <summary>
    /// Schreibt den Widerruf; FkErfasser, ErstelltAm und GesendetAm bleiben. 0, wenn es ihn nicht gibt.
    /// </summary>
    public int UpdateWiderruf(WiderrufModel widerruf) {
      // Reuses WiderrufParameter, so @erf, @erstellt and @gesendet are bound but never named in
      // this statement, which leaves those columns unchanged.
      return Ausfuehren("UPDATE EprdWiderruf SET Status = @status, GeaendertAm = @geaendert, FreigegebenAm = @freigegeben, KKPat = @kk, " +
                        "VNrPat = @vnr, GebDatumPat = @geb, Geschlecht_Code = @geschl, EwReg = @ewreg, EwSpei = @ewspei, " +
                        "EwFrueh = @ewfrueh, EwKhAw = @ewkhaw WHERE Id = @id", WiderrufParameter(widerruf));
    }

    /// <summary>
    /// Returns 0 when no row has this id.
    /// </summary>
    public int DeleteWiderruf(string id) {
      return Ausfuehren("DELETE FROM EprdWiderruf WHERE Id = @id", ("@id", id));
    }

    /// <summary>
    /// Changes only Status; GeaendertAm is not touched, so a status change leaves no change time.
    /// </summary>
    public int SetWiderrufStatus(string id, int status) {
      return Ausfuehren("UPDATE EprdWiderruf SET Status = @status WHERE Id = @id", ("@status", status), ("@id", id));
    }

    /// <summary>
    /// A null gesendetAm becomes DBNull in DbWert and clears the stored send time.
    /// </summary>
    public int SetWiderrufGesendet(string id, int status, DateTime? gesendetAm) {
      return Ausfuehren("UPDATE EprdWiderruf SET Status = @status, GesendetAm = @gesendet WHERE Id = @id",
                        ("@status", status), ("@gesendet", gesendetAm), ("@id", id));
    }

    /// <summary>
    /// The names must match the placeholders in both the insert and the update; DbWert turns null
    /// into DBNull and DateTime into text in the format yyyy-MM-dd HH:mm:ss, which DatumN parses
    /// back exactly.
    /// </summary>
    private static (string, object)[] WiderrufParameter(WiderrufModel w) {
      return new (string, object)[] {
        ("@id", w.Id), ("@erf", w.FkErfasser), ("@status", w.Status), ("@erstellt", w.ErstelltAm), ("@geaendert", w.GeaendertAm),
        ("@freigegeben", w.FreigegebenAm), ("@gesendet", w.GesendetAm), ("@kk", w.KKPat), ("@vnr", w.VNrPat), ("@geb", w.GebDatumPat),
        ("@geschl", w.Geschlecht_Code), ("@ewreg", w.EwReg), ("@ewspei", w.EwSpei), ("@ewfrueh", w.EwFrueh), ("@ewkhaw", w.EwKhAw)
      };
    }

    #endregion

    #region Selbstauskünfte

    /// <summary>
    /// Same column mapping as GetWiderruf, but the key is an integer; returns null when nothing
    /// matches.
    /// </summary>
    public SelbstAuskunftModel GetSelbstAuskunft(int id) {
      return Lesen("SELECT * FROM EprdSelbstAuskunft WHERE Id = @id", r => new SelbstAuskunftModel {
        Id = Zahl(r, "Id"),
        FkErfasser = Text(r, "FkErfasser"),
        Status = Zahl(r, "Status"),
        ErstelltAm = Datum(r, "ErstelltAm"),
        GeaendertAm = DatumN(r, "GeaendertAm"),
        FreigegebenAm = DatumN(r, "FreigegebenAm"),
        GesendetAm = DatumN(r, "GesendetAm"),
        NamePat = Text(r, "NamePat"),
        VNrPat = Text(r, "VNrPat"),
        GebDatumPat = Datum(r, "GebDatumPat"),
        Geschlecht_Code = Text(r, "Geschlecht_Code"),
        AuftragsNr = Text(r, "AuftragsNr")
      }, ("@id", id)).FirstOrDefault();
    }

    /// <summary>
    /// Legt die Selbstauskunft an; die Datenbank vergibt die Id (Rückgabe, auch in auskunft.Id).
    /// </summary>
    public int InsertSelbstAuskunft(SelbstAuskunftModel auskunft) {
      // Id is left out so SQLite assigns it; the return value of this statement is ignored.
      Ausfuehren("INSERT INTO EprdSelbstAuskunft (FkErfasser, Status, ErstelltAm, GeaendertAm, FreigegebenAm, GesendetAm, NamePat, VNrPat, " +
                 "GebDatumPat, Geschlecht_Code, AuftragsNr) VALUES (@erf, @status, @erstellt, @geaendert, @freigegeben, @gesendet, " +
                 "@name, @vnr, @geb, @geschl, @auftrag)",
                 ("@erf", auskunft.FkErfasser), ("@status", auskunft.Status), ("@erstellt", auskunft.ErstelltAm),
                 ("@geaendert", auskunft.GeaendertAm), ("@freigegeben", auskunft.FreigegebenAm), ("@gesendet", auskunft.GesendetAm),
                 ("@name", auskunft.NamePat), ("@vnr", auskunft.VNrPat), ("@geb", auskunft.GebDatumPat),
                 ("@geschl", auskunft.Geschlecht_Code), ("@auftrag", auskunft.AuftragsNr));
      // last_insert_rowid gives the rowid of the latest insert on this connection, so it must run
      // straight after the INSERT on the same _con; the long it returns is narrowed with
      // Convert.ToInt32.
      auskunft.Id = Convert.ToInt32(Wert("SELECT last_insert_rowid()"));
      return auskunft.Id;
    }

    /// <summary>
    /// Schreibt die Selbstauskunft; FkErfasser, ErstelltAm, GesendetAm und AuftragsNr bleiben. 0, wenn es sie nicht gibt.
    /// </summary>
    public int UpdateSelbstAuskunft(SelbstAuskunftModel auskunft) {
      // AuftragsNr is not in the SET list, so a number stored by SetSelbstAuskunftGesendet
      // survives later edits.
      return Ausfuehren("UPDATE EprdSelbstAuskunft SET Status = @status, GeaendertAm = @geaendert, FreigegebenAm = @freigegeben, " +
                        "NamePat = @name, VNrPat = @vnr, GebDatumPat = @geb, Geschlecht_Code = @geschl WHERE Id = @id",
                        ("@status", auskunft.Status), ("@geaendert", auskunft.GeaendertAm), ("@freigegeben", auskunft.FreigegebenAm),
                        ("@name", auskunft.NamePat), ("@vnr", auskunft.VNrPat), ("@geb", auskunft.GebDatumPat),
                        ("@geschl", auskunft.Geschlecht_Code), ("@id", auskunft.Id));
    }

    /// <summary>
    /// Returns 0 when no row has this id.
    /// </summary>
    public int DeleteSelbstAuskunft(int id) {
      return Ausfuehren("DELETE FROM EprdSelbstAuskunft WHERE Id = @id", ("@id", id));
    }

    /// <summary>
    /// Changes only Status, not GeaendertAm.
    /// </summary>
    public int SetSelbstAuskunftStatus(int id, int status) {
      return Ausfuehren("UPDATE EprdSelbstAuskunft SET Status = @status WHERE Id = @id", ("@status", status), ("@id", id));
    }

    /// <summary>
    /// Ergebnis der Übertragung: Status, Sendezeit und die vom Register vergebene Auftragsnummer.
    /// </summary>
    public int SetSelbstAuskunftGesendet(int id, int status, DateTime? gesendetAm, string auftragsNr) {
      // Writes status, send time and order number in one statement, so they cannot end up half
      // updated.
      return Ausfuehren("UPDATE EprdSelbstAuskunft SET Status = @status, GesendetAm = @gesendet, AuftragsNr = @auftrag WHERE Id = @id",
                        ("@status", status), ("@gesendet", gesendetAm), ("@auftrag", auftragsNr), ("@id", id));
    }

    #endregion
  }
}
