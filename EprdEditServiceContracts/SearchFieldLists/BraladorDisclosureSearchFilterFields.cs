/*
 * Filter list for the self-disclosure search: name/address, insurance number and order number, all
 * as text. The optPatVersNr key is also used by the case and revocation lists.
 */
using EprdEditServiceContracts.CommandModels;

namespace EprdEditServiceContracts.SearchFieldLists {
  // Filterfelder der Selbstauskunftsuche
  public class BraladorDisclosureSearchFilterFields : SearchFilterModel {
    public BraladorDisclosureSearchFilterFields() {
      Add("optNamePat", SearchFilterType.String, "Name/Adresse Pat.");
      Add("optPatVersNr", SearchFilterType.String, "Versicherten-Nr. Pat.");
      Add("optAuftragsNr", SearchFilterType.String, "Auftrags-Nr.");
    }
  }
}
