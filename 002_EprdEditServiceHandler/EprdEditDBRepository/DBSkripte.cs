/*
 * Holds the SQL for the service's database as constants, together with two seed matrices: a script
 * creating the 4.0 tables, an update script to 4.0.1, the roles as code and name, and the key
 * values as table name, code and label. EprdOperation under EprdFall, EprdOPArtikel under
 * EprdOperation, SchluesselWert under Schluessel and ErfasserRolle under Erfasser are declared
 * with ON DELETE CASCADE. SchluesselWert allows each code only once per key, so the Schluessel
 * matrix must not repeat a pair of table name and code. UNIQUE on Schluessel.Name likewise allows
 * each table name only once.
 */
namespace EprdEditDBRepository
{
  /// <summary>
  /// Struktur der Datenbank: Anlage in Version 4.0, Update auf 4.0.1 und die Stammdaten einer neuen Datenbank.
  /// Datumswerte stehen als Text "yyyy-MM-dd HH:mm:ss" in der Datenbank.
  /// </summary>
  public static class DBSkripte
  {
    /// <summary>
    /// Version_4n0 names the state that CreateStructure_4n0 builds. UpdateStructure_4n0_1 belongs
    /// only on a database at this version, because running it a second time fails when ADD COLUMN
    /// meets a column that already exists. Its UPDATE has no WHERE, so every DBVersion row becomes
    /// '4.0.1'. Each Id column is a TEXT primary key, except in EprdSelbstAuskunft, whose INTEGER
    /// AUTOINCREMENT key is assigned by the database. When an insert omits them, the Ew columns
    /// default to -1 and Menge defaults to 1; EwKhAw has that default only in EprdWiderruf.
    /// </summary>
    public const string Version_4n0 = "4.0";

    /// <summary>
    /// Legt die Tabellen der Version 4.0 an (ohne Versionszeile und Stammdaten, die schreibt EprdEditDBHandler).
    /// </summary>
    internal const string CreateStructure_4n0 = @"
CREATE TABLE DBVersion (Version TEXT NOT NULL);

CREATE TABLE Schluessel (
  Id TEXT PRIMARY KEY,
  Name TEXT NOT NULL UNIQUE);
CREATE TABLE SchluesselWert (
  Id TEXT PRIMARY KEY,
  FkSchluessel TEXT NOT NULL REFERENCES Schluessel(Id) ON DELETE CASCADE,
  Code TEXT NOT NULL,
  Bezeichnung TEXT,
  UNIQUE (FkSchluessel, Code));

CREATE TABLE Rolle (
  Code TEXT PRIMARY KEY,
  Bezeichnung TEXT NOT NULL);
CREATE TABLE Erfasser (
  Id TEXT PRIMARY KEY,
  Name TEXT,
  Benutzer TEXT NOT NULL UNIQUE,
  Passwort TEXT,
  Gesperrt INTEGER NOT NULL DEFAULT 0);
CREATE TABLE ErfasserRolle (
  FkErfasser TEXT NOT NULL REFERENCES Erfasser(Id) ON DELETE CASCADE,
  RolleCode TEXT NOT NULL REFERENCES Rolle(Code),
  PRIMARY KEY (FkErfasser, RolleCode));

CREATE TABLE Operateur (
  Id TEXT PRIMARY KEY,
  Titel TEXT,
  Vorname TEXT,
  Nachname TEXT);

CREATE TABLE Mandant (
  Id TEXT PRIMARY KEY,
  MandantNr TEXT,
  MandantName TEXT,
  LizenzSchluessel TEXT,
  IkNr TEXT,
  Standort TEXT,
  BsNr INTEGER NOT NULL DEFAULT 0);

CREATE TABLE IntArtikel (
  Id TEXT PRIMARY KEY,
  ArtikelTyp_Code TEXT,
  Hersteller_Code TEXT,
  Bezeichnung TEXT);
CREATE TABLE IntArtikelIdent (
  FkIntArtikel TEXT NOT NULL REFERENCES IntArtikel(Id) ON DELETE CASCADE,
  Ident TEXT NOT NULL,
  IsPrim INTEGER NOT NULL DEFAULT 0);
CREATE INDEX IX_IntArtikelIdent_Ident ON IntArtikelIdent (Ident);
CREATE INDEX IX_IntArtikelIdent_Fk ON IntArtikelIdent (FkIntArtikel);

CREATE TABLE EprdFall (
  Id TEXT PRIMARY KEY,
  FkErfasser TEXT,
  Status INTEGER NOT NULL,
  ErstelltAm TEXT NOT NULL,
  GeaendertAm TEXT,
  FreigegebenAm TEXT,
  GesendetAm TEXT,
  AufnDatum TEXT,
  SatzId TEXT,
  Version INTEGER NOT NULL DEFAULT 0,
  KhIntKennz TEXT,
  KKPat TEXT,
  VNrPat TEXT,
  GebDatumPat TEXT,
  Geschlecht_Code TEXT,
  Titel TEXT,
  Vorname TEXT,
  Nachname TEXT,
  Strasse TEXT,
  PLZ TEXT,
  Ort TEXT,
  EwReg INTEGER NOT NULL DEFAULT -1,
  EwSpei INTEGER NOT NULL DEFAULT -1,
  EwFrueh INTEGER NOT NULL DEFAULT -1,
  EwKhAw INTEGER,
  Info TEXT,
  Valide INTEGER,
  Active_Flag INTEGER,
  Uebertragen INTEGER,
  KoerperGroesse INTEGER,
  KoerperGewicht INTEGER);
CREATE INDEX IX_EprdFall_Status ON EprdFall (Status);
CREATE INDEX IX_EprdFall_KhIntKennz ON EprdFall (KhIntKennz);

CREATE TABLE EprdOperation (
  Id TEXT PRIMARY KEY,
  FkEprdFall TEXT NOT NULL REFERENCES EprdFall(Id) ON DELETE CASCADE,
  OPNummer INTEGER NOT NULL,
  OPDatum TEXT,
  Gelenk_Code TEXT,
  Seite_Code TEXT,
  ArtEingriff_Code TEXT,
  VorOP_Code TEXT,
  Wechselgrund_Code TEXT,
  ZweiZeitWechsel INTEGER,
  ArztTitel TEXT,
  ArztVorname TEXT,
  ArztNachname TEXT,
  Freitext TEXT);
CREATE INDEX IX_EprdOperation_Fk ON EprdOperation (FkEprdFall);

CREATE TABLE EprdOPArtikel (
  Id TEXT PRIMARY KEY,
  FkEprdOperation TEXT NOT NULL REFERENCES EprdOperation(Id) ON DELETE CASCADE,
  LfdNr INTEGER NOT NULL,
  ArtikelNr TEXT,
  ArtikelTyp_Code TEXT,
  Hersteller_Code TEXT,
  Bezeichnung TEXT,
  Charge TEXT,
  Menge REAL NOT NULL DEFAULT 1,
  Einheit_Code TEXT,
  SerienNr TEXT);
CREATE INDEX IX_EprdOPArtikel_Fk ON EprdOPArtikel (FkEprdOperation);

CREATE TABLE EprdWiderruf (
  Id TEXT PRIMARY KEY,
  FkErfasser TEXT,
  Status INTEGER NOT NULL,
  ErstelltAm TEXT NOT NULL,
  GeaendertAm TEXT,
  FreigegebenAm TEXT,
  GesendetAm TEXT,
  KKPat TEXT,
  VNrPat TEXT,
  GebDatumPat TEXT,
  Geschlecht_Code TEXT,
  EwReg INTEGER NOT NULL DEFAULT -1,
  EwSpei INTEGER NOT NULL DEFAULT -1,
  EwFrueh INTEGER NOT NULL DEFAULT -1,
  EwKhAw INTEGER NOT NULL DEFAULT -1);

CREATE TABLE EprdSelbstAuskunft (
  Id INTEGER PRIMARY KEY AUTOINCREMENT,
  FkErfasser TEXT,
  Status INTEGER NOT NULL,
  ErstelltAm TEXT NOT NULL,
  GeaendertAm TEXT,
  FreigegebenAm TEXT,
  GesendetAm TEXT,
  NamePat TEXT,
  VNrPat TEXT,
  GebDatumPat TEXT,
  Geschlecht_Code TEXT,
  AuftragsNr TEXT);
";

    /// <summary>
    /// Update 4.0 -> 4.0.1: ASA, Qualitätsimplantat (JNU) und EndoCert-Eingriff je Operation.
    /// Die Anwendung führt es über EprdEditDBHandler.ExecuteScript aus (Properties.Resources.UpdateStructure_4n0_1 des Service).
    /// </summary>
    public const string UpdateStructure_4n0_1 = @"
ALTER TABLE EprdOperation ADD COLUMN ASA_Code TEXT;
ALTER TABLE EprdOperation ADD COLUMN QualImp_Code TEXT;
ALTER TABLE EprdOperation ADD COLUMN EndoCert_Code TEXT;
UPDATE DBVersion SET Version = '4.0.1';
";

    /// <summary>
    /// Rollen: Code, Name (der Client vergleicht die Namen).
    /// </summary>
    internal static readonly string[,] Rollen = {
      {"1", "Admin"}, {"2", "Arzt"}, {"3", "Erfasser"}, {"4", "Aufnehmender"}
    };

    /// <summary>
    /// Schlüsseltabellen einer neuen Datenbank: Tabellenname, Code, Bezeichnung.
    /// </summary>
    internal static readonly string[,] Schluessel = {
      {"Geschlecht", "1", "männlich"},
      {"Geschlecht", "2", "weiblich"},

      {"Gelenk", "1", "Hüfte"},
      {"Gelenk", "2", "Knie"},
      {"Gelenk", "3", "Totaler Femurersatz"},

      {"Seite", "1", "links"},
      {"Seite", "2", "rechts"},

      {"EingriffArt", "1", "Primäreingriff"},
      {"EingriffArt", "2", "Zusatzeingriff ohne Wechsel"},
      {"EingriffArt", "3", "Reoperation ohne Wechsel"},
      {"EingriffArt", "4", "Wechseleingriff"},

      {"VorOPHuefte", "1", "keine Vor-OP"},
      {"VorOPHuefte", "2", "Osteosynthese"},
      {"VorOPHuefte", "3", "Umstellungsosteotomie"},
      {"VorOPHuefte", "4", "Arthroskopie"},
      {"VorOPHuefte", "5", "sonstige Vor-OP"},

      {"VorOPKnie", "1", "keine Vor-OP"},
      {"VorOPKnie", "2", "Arthroskopie"},
      {"VorOPKnie", "3", "Umstellungsosteotomie"},
      {"VorOPKnie", "4", "Bandplastik"},
      {"VorOPKnie", "5", "Osteosynthese"},
      {"VorOPKnie", "6", "sonstige Vor-OP"},

      {"WechselgrundHuefte", "1", "aseptische Lockerung"},
      {"WechselgrundHuefte", "2", "Infektion"},
      {"WechselgrundHuefte", "3", "Luxation"},
      {"WechselgrundHuefte", "4", "periprothetische Fraktur"},
      {"WechselgrundHuefte", "5", "Implantatbruch"},
      {"WechselgrundHuefte", "6", "Abrieb/Verschleiß"},
      {"WechselgrundHuefte", "7", "sonstiger Grund"},

      {"WechselgrundKnie", "1", "aseptische Lockerung"},
      {"WechselgrundKnie", "2", "Infektion"},
      {"WechselgrundKnie", "3", "Instabilität"},
      {"WechselgrundKnie", "4", "periprothetische Fraktur"},
      {"WechselgrundKnie", "5", "Progression der Arthrose"},
      {"WechselgrundKnie", "6", "Arthrofibrose"},
      {"WechselgrundKnie", "7", "Patellaprobleme"},
      {"WechselgrundKnie", "8", "sonstiger Grund"},

      {"ReoperationsgrundTF", "1", "aseptische Lockerung"},
      {"ReoperationsgrundTF", "2", "Infektion"},
      {"ReoperationsgrundTF", "3", "Luxation"},
      {"ReoperationsgrundTF", "4", "periprothetische Fraktur"},
      {"ReoperationsgrundTF", "5", "Implantatversagen"},
      {"ReoperationsgrundTF", "6", "Tumorrezidiv"},
      {"ReoperationsgrundTF", "7", "sonstiger Grund"},

      // "2": erster Eingriff eines zweizeitigen Wechsels, es wird nichts implantiert
      {"Zweizeitwechsel", "1", "nein, einzeitiger Wechsel"},
      {"Zweizeitwechsel", "2", "ja, erster Eingriff (Ausbau)"},
      {"Zweizeitwechsel", "3", "ja, zweiter Eingriff (Wiedereinbau)"},

      {"ASA", "1", "ASA 1 - gesunder Patient"},
      {"ASA", "2", "ASA 2 - leichte Allgemeinerkrankung"},
      {"ASA", "3", "ASA 3 - schwere Allgemeinerkrankung"},
      {"ASA", "4", "ASA 4 - lebensbedrohliche Allgemeinerkrankung"},
      {"ASA", "5", "ASA 5 - moribunder Patient"},

      {"JNU", "J", "ja"},
      {"JNU", "N", "nein"},
      {"JNU", "U", "unbekannt"},

      {"ArtikelTyp", "1", "Hüftkomponente"},
      {"ArtikelTyp", "2", "Kniekomponente"},
      {"ArtikelTyp", "3", "Femurersatzkomponente"},
      {"ArtikelTyp", "4", "Knochenzement"},
      {"ArtikelTyp", "5", "sonstige Komponente"},

      {"Hersteller", "101", "Musterprothetik GmbH"},
      {"Hersteller", "102", "Endoplant AG"},
      {"Hersteller", "103", "Orthoform Medizintechnik GmbH"},
      {"Hersteller", "104", "Gelenkwerk KG"},
      {"Hersteller", "105", "Implantec Deutschland GmbH"},

      {"Einheit", "1", "Stück"},
      {"Einheit", "2", "Packung"},
      {"Einheit", "3", "Gramm"},
      {"Einheit", "4", "Milliliter"}
    };
  }
}
