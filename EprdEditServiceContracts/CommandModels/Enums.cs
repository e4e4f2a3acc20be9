/*
 * Integer codes shared by client and service: the plausibility result state, the named case
 * states, and the value kinds of search filter fields.
 */
namespace EprdEditServiceContracts.CommandModels {
  // Ergebnis der Online-Plausiprüfung (PlausiCheckResModel.ResultState, < 0 = Fehler)
  public enum PlausiCheckResState {
    InputValid = 0
  }

  // Fallstatus (1 Neu ... 8 gesperrt)
  public enum EpsState {
    Released = 3,
    Error = 4,
    Ok = 5,
    TransferError = 6,
    Removed = 7
  }

  public enum SearchFilterType {
    String,
    Boolean,
    Int,
    PosInt,
    Double,
    Date,
    DateTime
  }
}
