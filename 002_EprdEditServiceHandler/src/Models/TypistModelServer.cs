/*
 * Moves one user record between the contract model it inherits and the database layer, with every
 * database call made through ModelServerHelper.Run. Read is keyed on User, while Lock, Delete and
 * IsInUse are keyed on Id, so Id must already be set, either by Read or by the caller. Create and
 * Update send the current properties, roles included, through ToDb. After a failure, each int
 * method stores a message and the exception text and returns -1. Otherwise Read returns 1 when the
 * user was found and 0 when not, and the other methods pass on the database result.
 */
using System;
using System.Collections.Generic;
using EprdEditDBRepository.Models;
using EprdEditServiceContracts.CommandModels;
using xprocs;

namespace EprdEditServiceHandler.Models
{
  /// <summary>
  /// Benutzer (Erfasser). Read sucht nach dem Benutzernamen (User); Password ist der gespeicherte Hash,
  /// Create/Update speichern ihn wie empfangen (der Client hasht ein neues Passwort).
  /// </summary>
  public class TypistModelServer : TypistModel
  {
    /// <summary>
    /// Only Fail sets these, and nothing clears them, so after a later success they can still hold
    /// the text of an earlier failure.
    /// </summary>
    public string LastErrorMessage { get; set; }
    public string LastErrorMessageDetails { get; set; }

    public int Read() {
      try {
        var e = ModelServerHelper.Run(db => db.GetErfasserFuerBenutzer(User));
        // RoleCodes is replaced before the null check, so a failed lookup leaves an empty role map
        // instead of the previous user's roles.
        RoleCodes = new Dictionary<string, string>();
        if (e == null) {
          Id = Name = Password = null;
          Locked = 0;
          return 0;
        }
        Id = e.Id;
        Name = e.Name;
        User = e.Benutzer;
        Locked = e.Gesperrt;
        Password = e.Passwort;
        foreach (var role in e.Rollen) {
          // If e.Rollen yields the same key twice, Add throws and Read returns -1 through the
          // catch.
          RoleCodes.Add(role.Key, role.Value);
        }
        return 1;
      }
      catch (Exception ex) {
        return Fail("Fehler beim Lesen des Benutzers.", ex);
      }
    }

    public int Create() {
      try {
        return ModelServerHelper.Run(db => db.InsertErfasser(ToDb()));
      }
      catch (Exception ex) {
        return Fail("Fehler beim Anlegen des Benutzers.", ex);
      }
    }

    public int Update() {
      try {
        return ModelServerHelper.Run(db => db.UpdateErfasser(ToDb()));
      }
      catch (Exception ex) {
        return Fail("Fehler beim Ändern des Benutzers.", ex);
      }
    }

    /// <summary>Wird der Benutzer von einem Fall, Widerruf oder einer Selbstauskunft verwendet?</summary>
    public bool IsInUse() {
      // There is no catch here, so an exception from the call reaches the caller and
      // LastErrorMessage is not set.
      return ModelServerHelper.Run(db => db.ErfasserWirdVerwendet(Id));
    }

    public int Lock() {
      try {
        return ModelServerHelper.Run(db => db.SperreErfasser(Id));
      }
      catch (Exception ex) {
        return Fail("Fehler beim Sperren des Benutzers.", ex);
      }
    }

    public int Delete() {
      try {
        return ModelServerHelper.Run(db => db.DeleteErfasser(Id));
      }
      catch (Exception ex) {
        return Fail("Fehler beim Löschen des Benutzers.", ex);
      }
    }

    private ErfasserModel ToDb() {
      var e = new ErfasserModel {Id = Id, Name = Name, Benutzer = User, Gesperrt = Locked, Passwort = Password};
      foreach (var role in RoleCodes) {
        e.Rollen.Add(role.Key, role.Value);
      }
      return e;
    }

    /// <summary>
    /// -1 is the common failure code of all the int-returning methods here.
    /// </summary>
    private int Fail(string msg, Exception ex) {
      LastErrorMessage = msg;
      LastErrorMessageDetails = AppFunctions.GetExceptionText(ex);
      return -1;
    }
  }
}
