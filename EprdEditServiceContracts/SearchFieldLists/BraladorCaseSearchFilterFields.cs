/*
 * Builds the eighteen filter fields of the case search in a fixed order: patient and admission
 * data, article data, typist and creation time, then four consent flags. Each entry pairs a key
 * with a value kind and a display text.
 */
using EprdEditServiceContracts.CommandModels;

namespace EprdEditServiceContracts.SearchFieldLists {
  // Filterfelder der Fallsuche (Schlüssel wie BraladorMainModel.GetCasesOverviewSearchFields)
  public class BraladorCaseSearchFilterFields : SearchFilterModel {
    public BraladorCaseSearchFilterFields() {
      Add("optKHIntKennz", SearchFilterType.String, "KH-internes Kennzeichen");
      Add("optPatName", SearchFilterType.String, "Name Pat.");
      Add("optPatVersNr", SearchFilterType.String, "Versicherten-Nr. Pat.");
      Add("optPatKK", SearchFilterType.String, "Krankenkassen-IK Pat.");
      // Admission, surgery and birth dates use the Date kind, while optErstelltAm further down is
      // DateTime and so also carries a time.
      Add("optAufnDatum", SearchFilterType.Date, "Aufnahme Datum Pat.");
      Add("optOPDatum", SearchFilterType.Date, "OP Datum Pat.");
      // Age is the only PosInt field in this list.
      Add("optAlterAufn", SearchFilterType.PosInt, "Alter bei Aufnahme Pat.");
      Add("optGebDatum", SearchFilterType.Date, "Geburtsdatum Pat.");
      Add("optGeschlecht", SearchFilterType.String, "Geschlecht Pat.");
      Add("optArtNr", SearchFilterType.String, "Artikel Nummer");
      Add("optArtCharge", SearchFilterType.String, "Artikel Charge/LOT");
      Add("optArtHersteller", SearchFilterType.String, "Artikel Hersteller");
      Add("optErfasser", SearchFilterType.String, "Erfasser");
      Add("optErstelltAm", SearchFilterType.DateTime, "ErstelltAm");
      Add("optEWReg", SearchFilterType.Boolean, "EW Reg.");
      Add("optEWSpei", SearchFilterType.Boolean, "EW Spei.");
      Add("optEWFrueh", SearchFilterType.Boolean, "EW Früh.");
      Add("optEWKhAw", SearchFilterType.Boolean, "EW KH-AW");
    }
  }
}
