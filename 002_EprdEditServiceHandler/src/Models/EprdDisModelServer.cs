/*
 * Server side of a self-disclosure. It reads, creates, updates and deletes the record through
 * ModelServerHelper.Run, one transaction per call. SendToReg posts the object itself to the
 * register's "selbstauskunft" call. Errors from any step become -1, with the message fields set by
 * Fail.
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
  /// Selbstauskunft (Id vom Server vergeben). SendToReg: angenommen -> Auftragsnummer des Registers als RequestNr,
  /// Status 5; abgelehnt -> Status 4 (-1); Register nicht erreichbar -> Status 6 (-1).
  /// </summary>
  public class EprdDisModelServer : EprdDisclosureModel
  {
    public string LastErrorMessage { get; set; }
    public string LastErrorMessageDetails { get; set; }

    public int Read() {
      try {
        var s = ModelServerHelper.Run(db => db.GetSelbstAuskunft(Id));
        if (s == null) {
          // 0 when no record has this Id; the properties then keep their previous values.
          return 0;
        }
        FkTypist = s.FkErfasser;
        State = s.Status;
        CreationTS = s.ErstelltAm;
        ChangeTS = s.GeaendertAm;
        ReleaseTS = s.FreigegebenAm;
        TransferTS = s.GesendetAm;
        NamePat = s.NamePat;
        InsuranceNr = s.VNrPat;
        Birthday = s.GebDatumPat;
        SexCode = s.Geschlecht_Code;
        RequestNr = s.AuftragsNr;
        return 1;
      }
      catch (Exception ex) {
        return Fail("Fehler beim Lesen der Selbstauskunft.", ex);
      }
    }

    /// <summary>Legt die Selbstauskunft an und setzt die neue Id</summary>
    public int Create() {
      try {
        // The mapped object is kept in a local because InsertSelbstAuskunft is expected to set its
        // Id, which the next lines copy back to the caller.
        var s = ToDb();
        ModelServerHelper.Run(db => db.InsertSelbstAuskunft(s));
        Id = s.Id;
        // Returns 1 whatever InsertSelbstAuskunft returned, unlike Update and Delete, which pass
        // the repository result through.
        return 1;
      }
      catch (Exception ex) {
        return Fail("Fehler beim Speichern der neuen Selbstauskunft.", ex);
      }
    }

    public int Update() {
      try {
        return ModelServerHelper.Run(db => db.UpdateSelbstAuskunft(ToDb()));
      }
      catch (Exception ex) {
        return Fail("Fehler beim Ändern der Selbstauskunft.", ex);
      }
    }

    public int Delete() {
      try {
        return ModelServerHelper.Run(db => db.DeleteSelbstAuskunft(Id));
      }
      catch (Exception ex) {
        return Fail("Fehler beim Löschen der Selbstauskunft.", ex);
      }
    }

    public int SendToReg() {
      JObject answer;
      try {
        // Only the register call is inside this try, so unreachable and rejected are handled
        // separately.
        answer = RegistryClient.Post("selbstauskunft", this);
      }
      catch (Exception ex) {
        // TransferError is stored at once in its own transaction, so the record shows status 6
        // even though -1 is returned.
        SetState((int)EpsState.TransferError);
        return Fail("Das Register ist nicht erreichbar, die Selbstauskunft wurde nicht übertragen.", ex);
      }
      try {
        if (!RegistryClient.Accepted(answer)) {
          // Error state is stored, and the details carry the register's error texts joined line by
          // line.
          SetState((int)EpsState.Error);
          LastErrorMessage = "Das Register hat die Selbstauskunft abgelehnt.";
          LastErrorMessageDetails = RegistryClient.Texts(answer, "Errors");
          return -1;
        }
        State = (int)EpsState.Ok;
        TransferTS = DateTime.Now;
        // The register's OrderNr becomes RequestNr and is saved together with state and send time
        // in one call. The repository result is returned.
        RequestNr = answer.Value<string>("OrderNr");
        return ModelServerHelper.Run(db => db.SetSelbstAuskunftGesendet(Id, State, TransferTS, RequestNr));
      }
      catch (Exception ex) {
        return Fail("Fehler beim Speichern des Übertragungsergebnisses.", ex);
      }
    }

    /// <summary>
    /// Updates the status in memory and in the database. A database failure is only traced, so the
    /// caller's error result stays as it is.
    /// </summary>
    private void SetState(int state) {
      State = state;
      try {
        ModelServerHelper.Run(db => db.SetSelbstAuskunftStatus(Id, state));
      }
      catch (Exception ex) {
        System.Diagnostics.Trace.WriteLine(AppFunctions.GetTraceMessage("ERROR", AppFunctions.GetExceptionText(ex)));
      }
    }

    /// <summary>
    /// Plain field-to-column mapping used by Create and Update; Id is passed as it stands.
    /// </summary>
    private SelbstAuskunftModel ToDb() {
      return new SelbstAuskunftModel {
        Id = Id, FkErfasser = FkTypist, Status = State, ErstelltAm = CreationTS, GeaendertAm = ChangeTS,
        FreigegebenAm = ReleaseTS, GesendetAm = TransferTS, NamePat = NamePat, VNrPat = InsuranceNr,
        GebDatumPat = Birthday, Geschlecht_Code = SexCode, AuftragsNr = RequestNr
      };
    }

    private int Fail(string msg, Exception ex) {
      LastErrorMessage = msg;
      LastErrorMessageDetails = AppFunctions.GetExceptionText(ex);
      return -1;
    }
  }
}
