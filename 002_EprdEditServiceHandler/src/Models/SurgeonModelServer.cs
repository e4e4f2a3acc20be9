/*
 * Server side of a surgeon with title, surname and first name. Read, create, update and delete
 * each run in their own transaction through ModelServerHelper.Run, and exceptions are turned into
 * -1 by Fail.
 */
using System;
using EprdEditDBRepository.Models;
using EprdEditServiceContracts.CommandModels;
using xprocs;

namespace EprdEditServiceHandler.Models
{
  /// <summary>
  /// Operateur (Rückgabe: &lt; 0 Fehler, 0 nicht gefunden, &gt; 0 erledigt)
  /// </summary>
  public class SurgeonModelServer : SurgeonModel
  {
    public string LastErrorMessage { get; set; }
    public string LastErrorMessageDetails { get; set; }

    public int Read() {
      try {
        var op = ModelServerHelper.Run(db => db.GetOperateurFuerId(Id));
        if (op == null) {
          // Clears the name fields on a miss so values from an earlier read are not returned; Id
          // keeps the requested value.
          Title = Name = Firstname = null;
          return 0;
        }
        Title = op.Titel;
        Name = op.Nachname;
        Firstname = op.Vorname;
        return 1;
      }
      catch (Exception ex) {
        return Fail("Fehler beim Lesen des Operateurs.", ex);
      }
    }

    public int Create() {
      try {
        // Create, Update and Delete return the repository's result unchanged, so their meaning
        // follows the repository's return values.
        return ModelServerHelper.Run(db => db.InsertOperateur(ToDb()));
      }
      catch (Exception ex) {
        return Fail("Fehler beim Anlegen des Operateurs.", ex);
      }
    }

    public int Update() {
      try {
        return ModelServerHelper.Run(db => db.UpdateOperateur(ToDb()));
      }
      catch (Exception ex) {
        return Fail("Fehler beim Ändern des Operateurs.", ex);
      }
    }

    public int Delete() {
      try {
        return ModelServerHelper.Run(db => db.DeleteOperateur(Id));
      }
      catch (Exception ex) {
        return Fail("Fehler beim Löschen des Operateurs.", ex);
      }
    }

    private OperateurModel ToDb() {
      // Name maps to Nachname and Firstname to Vorname, the same way Read maps them back.
      return new OperateurModel {Id = Id, Titel = Title, Nachname = Name, Vorname = Firstname};
    }

    private int Fail(string msg, Exception ex) {
      LastErrorMessage = msg;
      LastErrorMessageDetails = AppFunctions.GetExceptionText(ex);
      return -1;
    }
  }
}
