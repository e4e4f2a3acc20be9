/*
 * Holds one shared instance that hands out two fixed lookup tables: search-field option keys
 * mapped to German display labels, and integer state codes mapped to German state names. Each
 * table is built on its first request and the same dictionary is returned afterwards.
 */
using System.Collections.Generic;

namespace SolveVex.Models.Bralador {
    public class BraladorMainModel {
        private static BraladorMainModel _instance;
    private Dictionary<string, string> _casesOverviewSearchFields;
    private Dictionary<int, string> _stateKeys;

    /// <summary>
    /// Creates the single instance on the first call and returns that same object on every later
    /// call, because the constructor is private.
    /// </summary>
    public static BraladorMainModel GetInstance() {
      if (_instance == null) {
        _instance = new BraladorMainModel();
      }

      return _instance;
    }

    private BraladorMainModel() {}

    /// <summary>
    /// The dictionary is cached, so every caller gets the same object and any change a caller makes
    /// is seen by all later callers.
    /// </summary>
    public Dictionary<string, string> GetCasesOverviewSearchFields() {
      if (_casesOverviewSearchFields == null) {
        _casesOverviewSearchFields = new Dictionary<string, string>
        {
          ["optKHIntKennz"] = "KH-internes Kennzeichen",
          ["optPatName"] = "Name Pat.",
          ["optPatVersNr"] = "Versicherten-Nr. Pat.",
          ["optPatKK"] = "Krankenkassen-IK Pat.",
          ["optAufnDatum"] = "Aufnahme Datum Pat.",
          ["optOPDatum"] = "OP Datum Pat.",
          ["optAlterAufn"] = "Alter bei Aufnahme Pat.",
          ["optGebDatum"] = "Geburtsdatum Pat.",
          ["optGeschlecht"] = "Geschlecht Pat.",
          ["optArtNr"] = "Artikel Nummer",
          ["optArtCharge"] = "Artikel Charge/LOT",
          ["optArtHersteller"] = "Artikel Hersteller",
          ["optErfasser"] = "Erfasser",
          ["optErstelltAm"] = "ErstelltAm",
          ["optEWReg"] = "EW Reg.",
          ["optEWSpei"] = "EW Spei.",
          ["optEWFrueh"] = "EW Früh.",
          ["optEWKhAw"] = "EW KH-AW"
        };
      }

      return _casesOverviewSearchFields;
    }

    /// <summary>
    /// Codes run from 1 to 8; looking up any other code with the indexer throws
    /// KeyNotFoundException, so callers with unknown codes should use TryGetValue.
    /// </summary>
    public Dictionary<int, string> GetStateKeys() {
      if (_stateKeys == null) {
        _stateKeys = new Dictionary<int, string> {
          [1] = "Neu",
          [2] = "Geändert",
          [3] = "Freigegeben",
          [4] = "Fehler",
          [5] = "OK",
          [6] = "Übertragungsfehler",
          [7] = "storniert",
          [8] = "gesperrt"
        };
      }
      return _stateKeys;
    }
  }
}
