/*
 * Server side of an EPRD case. It loads and stores the case with its surgeries and surgery
 * articles through the repository, and runs the plausibility check, transfer and cancellation
 * against the register. Each database action goes through ModelServerHelper.Run, so every call
 * gets its own connection and transaction. Register calls go through RegistryClient.Post, mostly
 * with the object itself as the JSON body. FromDb and ToDb map the database model to the contract
 * properties in both directions, including nested surgeries and articles. Exceptions are caught
 * per method and turned into -1 by Fail.
 */
using System;
using System.Collections.Generic;
using EprdEditDBRepository;
using EprdEditDBRepository.Models;
using EprdEditServiceContracts.CommandModels;
using EprdEditServiceHandler.Handler;
using Newtonsoft.Json.Linq;
using xprocs;

namespace EprdEditServiceHandler.Models
{
  /// <summary>
  /// EPRD-Fall mit Operationen und OP-Artikeln; Plausiprüfung, Senden und Storno über das Register.
  /// Rückgabe: &lt; 0 Fehler (LastErrorMessage), 0 nicht gefunden, &gt; 0 erledigt.
  /// </summary>
  public class EprdCaseModelServer : EprdCaseModel
  {
    /// <summary>
    /// Set by Fail or by a register rejection and never reset on success, so a value can stem from
    /// an earlier call on the same instance.
    /// </summary>
    public string LastErrorMessage { get; set; }
    public string LastErrorMessageDetails { get; set; }

    public int Read() {
      // Returns 1 when a case with this Id exists, 0 when none exists, and -1 on a database error
      // (see Lies).
      return Lies(db => db.GetFall(Id), "Fehler beim Lesen des Falls.");
    }

    /// <summary>Fall zur KIS-Fallnummer; keiner -> leeres Objekt, Rückgabe 0</summary>
    public int ReadForKisCaseNr(string kisCaseNr) {
      // Runs the same path as Read. On no match only Surgeries is cleared; the scalar properties
      // keep their current values.
      return Lies(db => db.GetFallFuerKhIntKennz(kisCaseNr), "Fehler beim Lesen des Falls zur KIS-Fallnummer.");
    }

    public int Create() {
      try {
        // Returns InsertFall's result unchanged. Case, surgeries and articles go to the database
        // in one Run, so an exception from InsertFall closes that single transaction with
        // CloseDB(false).
        return ModelServerHelper.Run(db => db.InsertFall(ToDb()));
      }
      catch (Exception ex) {
        return Fail("Fehler beim Speichern des neuen Falls.", ex);
      }
    }

    public int Update() {
      try {
        // Writes the full mapped case, including surgeries and articles, and passes UpdateFall's
        // result through.
        return ModelServerHelper.Run(db => db.UpdateFall(ToDb()));
      }
      catch (Exception ex) {
        return Fail("Fehler beim Ändern des Falls.", ex);
      }
    }

    public int Delete() {
      try {
        // Deletes by Id only; the in-memory properties stay as they were.
        return ModelServerHelper.Run(db => db.DeleteFall(Id));
      }
      catch (Exception ex) {
        return Fail("Fehler beim Löschen des Falls.", ex);
      }
    }

    /// <summary>Online-Plausiprüfung des (noch nicht gespeicherten) Falls beim Register</summary>
    public PlausiCheckResModel DoPlausiCheck() {
      var res = new PlausiCheckResModel();
      try {
        // Posts the in-memory object, so the check sees the current edits even if they have not
        // been saved.
        var answer = RegistryClient.Post("plausi", this);
        res.ResultState = answer.Value<int>("ResultState");
        // Copies the warnings as Key/Value pairs. RegistryClient.Texts prints the same shape as
        // "OP <Key>: <Value>".
        foreach (var w in (JArray)answer["Warnings"]) {
          res.Warnings.Add(new KeyValuePair<string, string>(w.Value<string>("Key"), w.Value<string>("Value")));
        }
        // Only a negative ResultState fills the error fields. Warnings with a ResultState of 0 or
        // more leave them untouched.
        if (res.ResultState < 0) {
          LastErrorMessage = "Die Plausibilitätsprüfung hat Fehler ergeben.";
          LastErrorMessageDetails = RegistryClient.Texts(answer, "Errors");
        }
      }
      catch (Exception ex) {
        // An unreachable register and a malformed answer both end here with ResultState -1.
        // Callers tell these apart from a check with errors only by LastErrorMessage.
        res.ResultState = -1;
        Fail("Das Register ist für die Plausibilitätsprüfung nicht erreichbar.", ex);
      }
      return res;
    }

    /// <summary>Speichert State wie gesendet</summary>
    public int ChangeState() {
      try {
        // Writes State exactly as set by the caller; no transition is checked here.
        return ModelServerHelper.Run(db => db.SetFallStatus(Id, State));
      }
      catch (Exception ex) {
        return Fail("Fehler beim Ändern des Fallstatus.", ex);
      }
    }

    /// <summary>
    /// Sendet den gespeicherten Fall: angenommen -> Status 5 mit Satz-Id/Version des Registers;
    /// abgelehnt -> Status 4 (Rückgabe -1, Fehler des Registers in den Details); nicht erreichbar -> Status 6 (-1).
    /// </summary>
    public int SendToReg() {
      JObject answer;
      try {
        // Only the register call sits in this try, so a network failure is kept apart from a
        // failure while storing the answer below.
        answer = RegistryClient.Post("fall", this);
      }
      catch (Exception ex) {
        // SetState stores TransferError in its own transaction before -1 is returned. Status 6 is
        // one of the two states GetCasesForTransfer collects, so the case is picked up again for
        // another attempt.
        SetState((int)EpsState.TransferError);
        return Fail("Das Register ist nicht erreichbar, der Fall wurde nicht übertragen.", ex);
      }
      try {
        // Accepted is true only for a JSON true, so a missing or null flag counts as a rejection.
        if (!RegistryClient.Accepted(answer)) {
          SetState((int)EpsState.Error);
          LastErrorMessage = "Das Register hat den Fall abgelehnt.";
          LastErrorMessageDetails = RegistryClient.Texts(answer, "Errors");
          return -1;
        }
        // The properties are set before the write, so after a failed save the object already shows
        // Ok and the register's record id.
        State = (int)EpsState.Ok;
        TransferTS = DateTime.Now;
        Transfered = 1;
        // RecordId becomes SetId, which Reverse later posts to cancel the case at the register.
        SetId = answer.Value<string>("RecordId");
        Version = answer.Value<int>("Version");
        return ModelServerHelper.Run(db => db.SetFallGesendet(Id, State, TransferTS, Transfered, SetId, Version));
      }
      catch (Exception ex) {
        return Fail("Fehler beim Speichern des Übertragungsergebnisses.", ex);
      }
    }

    /// <summary>Storniert den Fall beim Register (Satz-Id) -> Status 7</summary>
    public int Reverse() {
      try {
        // Only the record id is posted, as an anonymous object with the single property RecordId.
        var answer = RegistryClient.Post("storno", new {RecordId = SetId});
        if (!RegistryClient.Accepted(answer)) {
          LastErrorMessage = "Das Register hat das Storno abgelehnt.";
          LastErrorMessageDetails = RegistryClient.Texts(answer, "Errors");
          return -1;
        }
        // Removed is stored only after the register accepted. On a rejection the stored state
        // stays unchanged.
        State = (int)EpsState.Removed;
        return ModelServerHelper.Run(db => db.SetFallStatus(Id, State));
      }
      catch (Exception ex) {
        return Fail("Fehler beim Stornieren des Falls.", ex);
      }
    }

    /// <summary>Ids der Fälle in Status 3 und 6</summary>
    public int GetCasesForTransfer(List<string> caseIds) {
      try {
        // Appends to the caller's list instead of replacing it, so the returned Count includes
        // earlier entries. For example, 2 ids already in the list plus 3 found returns 5.
        caseIds.AddRange(ModelServerHelper.Run(db => db.GetFallIdsZurUebertragung()));
        return caseIds.Count;
      }
      catch (Exception ex) {
        return Fail("Fehler beim Lesen der zu übertragenden Fälle.", ex);
      }
    }

    /// <summary>
    /// Sets the status in memory and in its own transaction. A database failure here is only
    /// traced, so the caller's own error message and result are kept.
    /// </summary>
    private void SetState(int state) {
      State = state;
      try {
        ModelServerHelper.Run(db => db.SetFallStatus(Id, state));
      }
      catch (Exception ex) {
        // Writes to System.Diagnostics.Trace only; the caller learns nothing of this failure.
        System.Diagnostics.Trace.WriteLine(AppFunctions.GetTraceMessage("ERROR", AppFunctions.GetExceptionText(ex)));
      }
    }

    /// <summary>
    /// Shared read path for Read and ReadForKisCaseNr. It runs the given query, clears Surgeries,
    /// then maps a found row through FromDb. It returns 1, 0 or -1.
    /// </summary>
    private int Lies(Func<EprdEditDBHandler, FallModel> lesen, string fehler) {
      try {
        var fall = ModelServerHelper.Run(lesen);
        // Cleared before the null check, so a miss also leaves an empty surgery list, and FromDb
        // never appends to old surgeries.
        Surgeries.Clear();
        if (fall == null) {
          return 0;
        }
        FromDb(fall);
        return 1;
      }
      catch (Exception ex) {
        return Fail(fehler, ex);
      }
    }

    /// <summary>
    /// Copies every stored column onto the contract properties and rebuilds Surgeries with their
    /// Articles in stored order. It relies on Lies having cleared Surgeries first.
    /// </summary>
    private void FromDb(FallModel f) {
      Id = f.Id;
      FkTypist = f.FkErfasser;
      State = f.Status;
      CreationTS = f.ErstelltAm;
      ChangeTS = f.GeaendertAm;
      ReleaseTS = f.FreigegebenAm;
      TransferTS = f.GesendetAm;
      EntryDate = f.AufnDatum;
      SetId = f.SatzId;
      Version = f.Version;
      KISCaseNr = f.KhIntKennz;
      InsuranceInstitutionNr = f.KKPat;
      InsuranceNr = f.VNrPat;
      Birthday = f.GebDatumPat;
      SexCode = f.Geschlecht_Code;
      Title = f.Titel;
      FirstName = f.Vorname;
      Name = f.Nachname;
      Street = f.Strasse;
      Zip = f.PLZ;
      Town = f.Ort;
      AssentReg = f.EwReg;
      AssentSave = f.EwSpei;
      AssentWarn = f.EwFrueh;
      // Nullable columns get fixed defaults: EwKhAw null becomes -1, Valide null 0, Active_Flag
      // null 1 and Uebertragen null 0. For example, a row with Active_Flag NULL loads with
      // ActiveFlag = 1.
      AssentStat = f.EwKhAw ?? -1;
      Info = f.Info;
      Valid = f.Valide ?? 0;
      ActiveFlag = f.Active_Flag ?? 1;
      Transfered = f.Uebertragen ?? 0;
      Height = f.KoerperGroesse;
      Weight = f.KoerperGewicht;
      foreach (var op in f.Operationen) {
        var s = new SurgeryModel {
          Id = op.Id, FkCase = op.FkEprdFall, Number = op.OPNummer, SurgeryDate = op.OPDatum,
          JointCode = op.Gelenk_Code, SideCode = op.Seite_Code, SurgeryTypeCode = op.ArtEingriff_Code,
          PreOpCode = op.VorOP_Code, ReOpCode = op.Wechselgrund_Code, TwiceTimeChange = op.ZweiZeitWechsel,
          SurgeonTitle = op.ArztTitel, SurgeonFirstname = op.ArztVorname, SurgeonName = op.ArztNachname,
          AsaCode = op.ASA_Code, QualImpInterventionCode = op.QualImp_Code, EndoCertInterventionCode = op.EndoCert_Code,
          Comment = op.Freitext
        };
        foreach (var a in op.OPArtikel) {
          s.Articles.Add(new SurgeryArticleModel {
            Id = a.Id, FkSurgery = a.FkEprdOperation, PositionNr = a.LfdNr, ArticleNr = a.ArtikelNr,
            ArticleTypeCode = a.ArtikelTyp_Code, ProducerCode = a.Hersteller_Code, Description = a.Bezeichnung,
            Lot = a.Charge, Amount = a.Menge, UnitCode = a.Einheit_Code, SerialNr = a.SerienNr
          });
        }
        Surgeries.Add(s);
      }
    }

    /// <summary>
    /// Inverse of FromDb. The children's parent keys come from this case's Id and each surgery's
    /// Id, not from FkCase or FkSurgery on the contract objects.
    /// </summary>
    private FallModel ToDb() {
      var f = new FallModel {
        Id = Id, FkErfasser = FkTypist, Status = State, ErstelltAm = CreationTS, GeaendertAm = ChangeTS,
        FreigegebenAm = ReleaseTS, GesendetAm = TransferTS, AufnDatum = EntryDate, SatzId = SetId, Version = Version,
        KhIntKennz = KISCaseNr, KKPat = InsuranceInstitutionNr, VNrPat = InsuranceNr, GebDatumPat = Birthday,
        Geschlecht_Code = SexCode, Titel = Title, Vorname = FirstName, Nachname = Name, Strasse = Street, PLZ = Zip,
        Ort = Town, EwReg = AssentReg, EwSpei = AssentSave, EwFrueh = AssentWarn, EwKhAw = AssentStat, Info = Info,
        Valide = Valid, Active_Flag = ActiveFlag, Uebertragen = Transfered, KoerperGroesse = Height, KoerperGewicht = Weight
      };
      foreach (var s in Surgeries) {
        // Kept in a local so that every article's FkEprdOperation points at the surgery being
        // built.
        var sId = s.Id;
        var op = new OperationModel {
          Id = sId, FkEprdFall = Id, OPNummer = s.Number, OPDatum = s.SurgeryDate, Gelenk_Code = s.JointCode,
          Seite_Code = s.SideCode, ArtEingriff_Code = s.SurgeryTypeCode, VorOP_Code = s.PreOpCode,
          Wechselgrund_Code = s.ReOpCode, ZweiZeitWechsel = s.TwiceTimeChange, ArztTitel = s.SurgeonTitle,
          ArztVorname = s.SurgeonFirstname, ArztNachname = s.SurgeonName, Freitext = s.Comment, ASA_Code = s.AsaCode,
          QualImp_Code = s.QualImpInterventionCode, EndoCert_Code = s.EndoCertInterventionCode
        };
        foreach (var a in s.Articles) {
          op.OPArtikel.Add(new OPArtikelModel {
            Id = a.Id, FkEprdOperation = sId, LfdNr = a.PositionNr, ArtikelNr = a.ArticleNr,
            ArtikelTyp_Code = a.ArticleTypeCode, Hersteller_Code = a.ProducerCode, Bezeichnung = a.Description,
            Charge = a.Lot, Menge = a.Amount, Einheit_Code = a.UnitCode, SerienNr = a.SerialNr
          });
        }
        f.Operationen.Add(op);
      }
      return f;
    }

    /// <summary>
    /// Common error exit for the class: a short message plus the exception text from AppFunctions,
    /// with -1 as the result.
    /// </summary>
    private int Fail(string msg, Exception ex) {
      LastErrorMessage = msg;
      LastErrorMessageDetails = AppFunctions.GetExceptionText(ex);
      return -1;
    }
  }
}
