using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Globalization;
using System.IO;
using Mono.Data.Sqlite;
using EprdEditDBRepository.Models;
using xprocs;

namespace EprdEditDBRepository
{
  /// <summary>
  /// Zugriff auf die SQLite-Datenbank des Service. Ein OpenDB/CloseDB-Paar ist eine Transaktion.
  /// Die Datei steht in der Einstellung DBFile (relativ = zum Programmverzeichnis).
  /// </summary>
  public partial class EprdEditDBHandler
  {
    private const string DatumFormat = "yyyy-MM-dd HH:mm:ss";

    private readonly string _dbDatei;
    private SqliteConnection _con;

    public EprdEditDBHandler() {
      var datei = ConfigurationManager.AppSettings["DBFile"];
      if (string.IsNullOrWhiteSpace(datei)) {
        throw new ConfigurationErrorsException("Die Einstellung 'DBFile' (Datenbankdatei) fehlt.");
      }
      _dbDatei = Path.IsPathRooted(datei) ? datei : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, datei);
    }

    #region Öffnen, Schließen, Version

    /// <summary>
    /// Öffnet die Datenbank und beginnt eine Transaktion. Eine neue Datei erhält die Struktur 4.0 mit Stammdaten.
    /// </summary>
    public void OpenDB() {
      _con = new SqliteConnection("Data Source=" + _dbDatei + ";Version=3;");
      try {
        _con.Open();
        // Der Service schreibt auch aus einer Hintergrundaufgabe: auf Sperren warten statt sofort scheitern
        Ausfuehren("PRAGMA busy_timeout = 5000;");
        Ausfuehren("PRAGMA foreign_keys = ON;");
        // IMMEDIATE: die Schreibsperre gleich holen, sonst können sich zwei lesende Transaktionen beim Schreiben blockieren
        Ausfuehren("BEGIN IMMEDIATE;");

        if (Convert.ToInt32(Wert("SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND name = 'DBVersion'")) == 0) {
          ErstelleDB();
        }
      }
      catch {
        SchliessenOhneCommit();
        throw;
      }
    }

    /// <summary>
    /// Beendet die Transaktion (true = Commit, false = Rollback) und schließt die Datenbank immer.
    /// </summary>
    public void CloseDB(bool commit) {
      if (_con == null) {
        return;
      }
      try {
        Ausfuehren(commit ? "COMMIT;" : "ROLLBACK;");
      }
      finally {
        SchliessenOhneCommit();
      }
    }

    public string GetCurrentDBVersion() {
      return Wert("SELECT Version FROM DBVersion LIMIT 1") as string;
    }

    /// <summary>
    /// Führt ein SQL-Skript (mehrere Anweisungen) in der laufenden Transaktion ganz oder gar nicht aus
    /// (der Service schließt auch nach einem Fehler mit CloseDB(true)).
    /// </summary>
    public void ExecuteScript(string script) {
      Atomar(() => Ausfuehren(script));
    }

    private void SchliessenOhneCommit() {
      _con.Close();
      _con.Dispose();
      _con = null;
    }

    /// <summary>
    /// Struktur 4.0, Version, Rollen, Schlüsseltabellen und der erste Benutzer (admin / admin123, Rolle Admin).
    /// </summary>
    private void ErstelleDB() {
      ExecuteScript(DBSkripte.CreateStructure_4n0);
      Ausfuehren("INSERT INTO DBVersion (Version) VALUES (@v)", ("@v", DBSkripte.Version_4n0));

      for (int i = 0; i < DBSkripte.Rollen.GetLength(0); i++) {
        Ausfuehren("INSERT INTO Rolle (Code, Bezeichnung) VALUES (@c, @b)", ("@c", DBSkripte.Rollen[i, 0]), ("@b", DBSkripte.Rollen[i, 1]));
      }

      var schluesselIds = new Dictionary<string, string>();
      for (int i = 0; i < DBSkripte.Schluessel.GetLength(0); i++) {
        var name = DBSkripte.Schluessel[i, 0];
        if (!schluesselIds.TryGetValue(name, out var id)) {
          id = NeueId();
          schluesselIds.Add(name, id);
          Ausfuehren("INSERT INTO Schluessel (Id, Name) VALUES (@id, @n)", ("@id", id), ("@n", name));
        }
        AddSchluesselWert(id, DBSkripte.Schluessel[i, 1], DBSkripte.Schluessel[i, 2]);
      }

      var admin = new ErfasserModel {
        Id = NeueId(),
        Name = "Administrator",
        Benutzer = "admin",
        Passwort = CipherFunctions.CreateSaltedMD5Hash("admin123")
      };
      admin.Rollen.Add("1", "Admin");
      InsertErfasser(admin);
    }

    #endregion

    #region Hilfsfunktionen

    private static string NeueId() {
      return Guid.NewGuid().ToString();
    }

    private static string IdOderNeu(string id) {
      return string.IsNullOrEmpty(id) ? NeueId() : id;
    }

    private static object DbWert(object wert) {
      switch (wert) {
        case null:
          return DBNull.Value;
        case DateTime d:
          return d.ToString(DatumFormat, CultureInfo.InvariantCulture);
        case decimal m:
          return (double)m;
        default:
          return wert;
      }
    }

    private SqliteCommand Befehl(string sql, (string Name, object Wert)[] parameter) {
      var cmd = _con.CreateCommand();
      cmd.CommandText = sql;
      foreach (var p in parameter) {
        cmd.Parameters.AddWithValue(p.Name, DbWert(p.Wert));
      }
      return cmd;
    }

    private int Ausfuehren(string sql, params (string Name, object Wert)[] parameter) {
      using (var cmd = Befehl(sql, parameter)) {
        return cmd.ExecuteNonQuery();
      }
    }

    private object Wert(string sql, params (string Name, object Wert)[] parameter) {
      using (var cmd = Befehl(sql, parameter)) {
        var wert = cmd.ExecuteScalar();
        return wert == DBNull.Value ? null : wert;
      }
    }

    private List<T> Lesen<T>(string sql, Func<IDataRecord, T> leser, params (string Name, object Wert)[] parameter) {
      var liste = new List<T>();
      using (var cmd = Befehl(sql, parameter))
      using (var rdr = cmd.ExecuteReader()) {
        while (rdr.Read()) {
          liste.Add(leser(rdr));
        }
      }
      return liste;
    }

    /// <summary>
    /// Führt mehrere Schreibzugriffe ganz oder gar nicht aus, auch wenn der Aufrufer danach mit CloseDB(true) schließt.
    /// </summary>
    private T Atomar<T>(Func<T> aktion) {
      Ausfuehren("SAVEPOINT atomar;");
      try {
        var rc = aktion();
        Ausfuehren("RELEASE atomar;");
        return rc;
      }
      catch {
        Ausfuehren("ROLLBACK TO atomar;");
        Ausfuehren("RELEASE atomar;");
        throw;
      }
    }

    private static string Text(IDataRecord r, string spalte) {
      var wert = r[spalte];
      return wert == DBNull.Value ? null : Convert.ToString(wert, CultureInfo.InvariantCulture);
    }

    private static int? ZahlN(IDataRecord r, string spalte) {
      var wert = r[spalte];
      return wert == DBNull.Value ? (int?)null : Convert.ToInt32(wert, CultureInfo.InvariantCulture);
    }

    private static int Zahl(IDataRecord r, string spalte) {
      return ZahlN(r, spalte) ?? 0;
    }

    private static decimal Dezimal(IDataRecord r, string spalte) {
      var wert = r[spalte];
      return wert == DBNull.Value ? 0m : Convert.ToDecimal(wert, CultureInfo.InvariantCulture);
    }

    private static DateTime? DatumN(IDataRecord r, string spalte) {
      var wert = Text(r, spalte);
      if (string.IsNullOrEmpty(wert)) {
        return null;
      }
      return DateTime.ParseExact(wert, DatumFormat, CultureInfo.InvariantCulture);
    }

    private static DateTime Datum(IDataRecord r, string spalte) {
      return DatumN(r, spalte) ?? DateTime.MinValue;
    }

    #endregion
  }
}
