/*
 * Filter list for the revocation search: insurance number, insurer IK and birth date. All three
 * keys also appear in the case search list.
 */
using EprdEditServiceContracts.CommandModels;

namespace EprdEditServiceContracts.SearchFieldLists {
  // Filterfelder der Widerrufsuche
  public class BraladorRevocationSearchFilterFields : SearchFilterModel {
    public BraladorRevocationSearchFilterFields() {
      Add("optPatVersNr", SearchFilterType.String, "Versicherten-Nr. Pat.");
      Add("optPatKK", SearchFilterType.String, "Krankenkassen-IK Pat.");
      Add("optGebDatum", SearchFilterType.Date, "Geburtsdatum Pat.");
    }
  }
}
