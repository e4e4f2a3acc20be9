/*
 * Server side of the single tenant record. Read loads the one stored row regardless of Id, and
 * Create and Update write the properties back, each in its own transaction through
 * ModelServerHelper.Run. Errors become -1 with the message fields set by Fail.
 */
using System;
using EprdEditDBRepository.Models;
using EprdEditServiceContracts.CommandModels;
using xprocs;

namespace EprdEditServiceHandler.Models
{
  /// <summary>
  /// Mandant: es gibt höchstens eine Zeile, gelesen wird sie unabhängig von der Id.
  /// Ohne Zeile liefert Read eine leere Id (der Client legt dann den Mandanten an).
  /// </summary>
  public class MandantModelServer : MandantModel
  {
    public string LastErrorMessage { get; set; }
    public string LastErrorMessageDetails { get; set; }

    public int Read() {
      try {
        // A missing row is replaced by a model whose Id is "", so every property below is still
        // overwritten with that empty model's values.
        var m = ModelServerHelper.Run(db => db.GetMandant()) ?? new MandantDatenModel {Id = ""};
        Id = m.Id;
        MandantNr = m.MandantNr;
        MandantName = m.MandantName;
        LicenceKey = m.LizenzSchluessel;
        IkNr = m.IkNr;
        BsNr = m.BsNr;
        Standort = m.Standort;
        // Compared against "", so a stored row whose Id is empty also reads as 0, the same as no
        // row.
        return Id == "" ? 0 : 1;
      }
      catch (Exception ex) {
        return Fail("Fehler beim Lesen der Mandantendaten.", ex);
      }
    }

    public int Create() {
      try {
        // Create and Update pass the repository's result through.
        return ModelServerHelper.Run(db => db.InsertMandant(ToDb()));
      }
      catch (Exception ex) {
        return Fail("Fehler beim Anlegen der Mandantendaten.", ex);
      }
    }

    public int Update() {
      try {
        return ModelServerHelper.Run(db => db.UpdateMandant(ToDb()));
      }
      catch (Exception ex) {
        return Fail("Fehler beim Ändern der Mandantendaten.", ex);
      }
    }

    private MandantDatenModel ToDb() {
      return new MandantDatenModel {
        Id = Id, MandantNr = MandantNr, MandantName = MandantName, LizenzSchluessel = LicenceKey,
        IkNr = IkNr, BsNr = BsNr, Standort = Standort
      };
    }

    private int Fail(string msg, Exception ex) {
      LastErrorMessage = msg;
      LastErrorMessageDetails = AppFunctions.GetExceptionText(ex);
      return -1;
    }
  }
}
