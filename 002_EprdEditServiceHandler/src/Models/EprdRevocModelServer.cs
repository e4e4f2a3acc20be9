/*
 * Server side of a consent revocation. It reads, creates, updates and deletes the record through
 * ModelServerHelper.Run, one transaction per call, and sends it to the register's "widerruf" call.
 * Unlike the case and self-disclosure sends, an accepted answer can still carry warnings. Those
 * warnings turn the result into -2 after the Ok state has already been saved. Other failures
 * become -1 through Fail.
 */
using System;
using EprdEditDBRepository.Models;
using EprdEditServiceContracts.CommandModels;
using EprdEditServiceHandler.Handler;
using Newtonsoft.Json.Linq;
using xprocs;

namespace EprdEditServiceHandler.Models
{
  /// <summary>
  /// Widerruf. SendToReg: angenommen -> Status 5 (1); mit Warnung des Registers -> Status 5 und -2 (Warnungstext);
  /// abgelehnt -> Status 4 (-1); Register nicht erreichbar -> Status 6 (-1).
  /// </summary>
  public class EprdRevocModelServer : EprdRevocationModel
  {
    public string LastErrorMessage { get; set; }
    public string LastErrorMessageDetails { get; set; }

    public int Read() {
      try {
        var w = ModelServerHelper.Run(db => db.GetWiderruf(Id));
        // 0 for an unknown Id; the properties then keep their earlier values.
        if (w == null) {
          return 0;
        }
        FkTypist = w.FkErfasser;
        State = w.Status;
        CreationTS = w.ErstelltAm;
        ChangeTS = w.GeaendertAm;
        ReleaseTS = w.FreigegebenAm;
        TransferTS = w.GesendetAm;
        InsuranceInstitutionNr = w.KKPat;
        InsuranceNr = w.VNrPat;
        Birthday = w.GebDatumPat;
        SexCode = w.Geschlecht_Code;
        AssentReg = w.EwReg;
        AssentSave = w.EwSpei;
        AssentWarn = w.EwFrueh;
        // Copied without a default, unlike the case server, because WiderrufModel declares EwKhAw
        // as a plain int.
        AssentStat = w.EwKhAw;
        return 1;
      }
      catch (Exception ex) {
        return Fail("Fehler beim Lesen des Widerrufs.", ex);
      }
    }

    public int Create() {
      try {
        // Create, Update and Delete pass the repository's result through unchanged.
        return ModelServerHelper.Run(db => db.InsertWiderruf(ToDb()));
      }
      catch (Exception ex) {
        return Fail("Fehler beim Speichern des neuen Widerrufs.", ex);
      }
    }

    public int Update() {
      try {
        return ModelServerHelper.Run(db => db.UpdateWiderruf(ToDb()));
      }
      catch (Exception ex) {
        return Fail("Fehler beim Ändern des Widerrufs.", ex);
      }
    }

    public int Delete() {
      try {
        return ModelServerHelper.Run(db => db.DeleteWiderruf(Id));
      }
      catch (Exception ex) {
        return Fail("Fehler beim Löschen des Widerrufs.", ex);
      }
    }

    public int SendToReg() {
      JObject answer;
      try {
        // Posts the whole in-memory object. Only this call sits in the try, so a network failure
        // is kept apart from the later steps.
        answer = RegistryClient.Post("widerruf", this);
      }
      catch (Exception ex) {
        // TransferError is stored in its own transaction before -1 is returned.
        SetState((int)EpsState.TransferError);
        return Fail("Das Register ist nicht erreichbar, der Widerruf wurde nicht übertragen.", ex);
      }
      try {
        if (!RegistryClient.Accepted(answer)) {
          // A rejection stores the error state and puts the register's error texts into the
          // details.
          SetState((int)EpsState.Error);
          LastErrorMessage = "Das Register hat den Widerruf abgelehnt.";
          LastErrorMessageDetails = RegistryClient.Texts(answer, "Errors");
          return -1;
        }
        State = (int)EpsState.Ok;
        TransferTS = DateTime.Now;
        // The sent state is saved before warnings are read, so a -2 result still means the
        // revocation is stored as Ok with its send time.
        ModelServerHelper.Run(db => db.SetWiderrufGesendet(Id, State, TransferTS));
        // Joins all warnings with CRLF. For example, two warnings with Key 1 and Key 2 give "OP 1:
        // ...\r\nOP 2: ..." and a result of -2, while an empty list gives "" and falls through to
        // 1.
        var warnings = RegistryClient.Texts(answer, "Warnings");
        if (warnings != "") {
          LastErrorMessage = "Der Widerruf wurde mit Warnung übertragen.";
          LastErrorMessageDetails = warnings;
          return -2;
        }
        // Returns a fixed 1, while the case and self-disclosure sends return the repository's
        // result.
        return 1;
      }
      catch (Exception ex) {
        return Fail("Fehler beim Speichern des Übertragungsergebnisses.", ex);
      }
    }

    /// <summary>
    /// Sets the status in memory and in the database. A database failure is only traced and does
    /// not replace the caller's result.
    /// </summary>
    private void SetState(int state) {
      State = state;
      try {
        ModelServerHelper.Run(db => db.SetWiderrufStatus(Id, state));
      }
      catch (Exception ex) {
        System.Diagnostics.Trace.WriteLine(AppFunctions.GetTraceMessage("ERROR", AppFunctions.GetExceptionText(ex)));
      }
    }

    /// <summary>
    /// Maps every contract property one to one onto the table model; used by Create and Update.
    /// </summary>
    private WiderrufModel ToDb() {
      return new WiderrufModel {
        Id = Id, FkErfasser = FkTypist, Status = State, ErstelltAm = CreationTS, GeaendertAm = ChangeTS,
        FreigegebenAm = ReleaseTS, GesendetAm = TransferTS, KKPat = InsuranceInstitutionNr, VNrPat = InsuranceNr,
        GebDatumPat = Birthday, Geschlecht_Code = SexCode, EwReg = AssentReg, EwSpei = AssentSave,
        EwFrueh = AssentWarn, EwKhAw = AssentStat
      };
    }

    private int Fail(string msg, Exception ex) {
      LastErrorMessage = msg;
      LastErrorMessageDetails = AppFunctions.GetExceptionText(ex);
      return -1;
    }
  }
}
