/*
 * Implements the service contract as one JSON command endpoint. ExecuteCommand deserializes an
 * incoming JsonCommand, has CommandHelper decrypt it, dispatches on the upper-cased command name
 * to a private Handle…Command method, then encrypts and serializes the JsonResult it gets back.
 * Most handlers follow one shape: deserialize Param, log it, then either call a …ModelServer
 * object or open an EprdEditDBHandler and map its rows to contract models; they return status 0
 * with a serialized payload, or status 2 with error text when a step reports a negative code or
 * throws. The constructor sets process-wide TLS settings, loads the two article service addresses
 * into ConfigEntries and runs the schema upgrade in UpdateDB. Product search chains external
 * lookups through ArtServiceHandler, swapping primary and failover addresses after a failure, and
 * can fall back to the internal article tables, with LastException carrying the failure reason
 * from the helper methods back to the handler.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;
using System.Windows.Forms;
using EprdEditDBRepository;
using EprdEditDBRepository.Models;
using EprdEditServiceContracts;
using EprdEditServiceContracts.CommandModels;
using EprdEditServiceContracts.Models;
using EprdEditServiceHandler.Handler;
using EprdEditServiceHandler.Models;
using Newtonsoft.Json;
using xprocs;
using Trace = System.Diagnostics.Trace;

namespace EprdEditServiceHandler
{
  /// <summary>
  /// Each instance has its own ConfigEntries and LastException, while UpdateChecked is static and
  /// shared by every instance in the process.
  /// </summary>
  public class EprdEditService : IEprdEditService
  {
    /// <summary>
    /// Static and shared by every instance; the constructor calls UpdateDB only while this is
    /// false.
    /// </summary>
    public static bool UpdateChecked;

    /// <summary>
    /// FindInternalProducts and FindExternalProducts set this when they fail, and
    /// HandleSearchProductCommand attaches it as the inner exception when the whole search fails.
    /// It keeps its value until overwritten, so it can still hold an exception from an earlier call
    /// on this instance.
    /// </summary>
    public Exception LastException;

    /// <summary>
    /// Certificate validation hook that accepts a server certificate only when the TLS stack
    /// reported no policy errors at all. A name mismatch, an untrusted chain or a missing
    /// certificate each makes the connection fail.
    /// </summary>
    public static bool MyRemoteCertificateValidationCallback(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
    {
      return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
    }

    /// <summary>
    /// Service-Constructor
    /// </summary>
    public EprdEditService() {
      // ServicePointManager settings are static and process-wide. Every later outgoing connection
      // made through it therefore uses this callback and protocol, not only the article service
      // calls, and every new instance assigns them again.
      System.Net.ServicePointManager.ServerCertificateValidationCallback = MyRemoteCertificateValidationCallback;
      // Because the flag is assigned rather than combined, TLS 1.2 becomes the only enabled
      // protocol.
      System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;

      var appRdr = new AppSettingsReader();

      // Both article service addresses are read from appSettings. If a key is missing, the
      // exception is traced and shown in a message box, and ConfigEntries keeps whatever was added
      // before the failure; for example, only the primary entry when the failover key is missing.
      try {
        string entry = "PrimaryArticleService";
        string val = (string)appRdr.GetValue(entry, typeof(string));
        // ConfigEntries is set up by its field initializer before this constructor body runs, so
        // Add works even though the field is declared further down. Each key is added once per new
        // instance, so Add never meets a duplicate here.
        ConfigEntries.Add(entry, val);

        entry = "FailoverArticleService";
        val = (string)appRdr.GetValue(entry, typeof(string));
        ConfigEntries.Add(entry, val);

      } catch (Exception ex) {
        var msg = "EprdEditService: Fehler beim Lesen der Konfigurationsdaten.\r\n";
        Trace.WriteLine(AppFunctions.GetTraceMessage("ERROR", msg + AppFunctions.GetExceptionText(ex)));
        // MessageBox.Show blocks until the dialog is closed, so on this path construction waits
        // for user input before the database check runs.
        MessageBox.Show(msg + "Für Details siehe Log-File.", "FEHLER", MessageBoxButtons.OK, MessageBoxIcon.Hand);
      }

      // Datenbankversion prüfen
      if (!UpdateChecked) {
        // UpdateDB is called outside the try block. Its exception therefore propagates out of the
        // constructor, and no instance is created when the upgrade fails.
        UpdateDB();
      }
    }

    /// <summary>
    /// Holds the keys PrimaryArticleService and FailoverArticleService. FindExternalProducts reads
    /// the primary entry and swaps the two values after a failed call, and the swap persists for
    /// later searches on this instance.
    /// </summary>
    public Dictionary<string, string> ConfigEntries = new Dictionary<string, string>();

    /// <summary>
    /// Simple text method used to test service communication
    /// </summary>
    /// <returns>Returns 'Hello'</returns>
    public string SayHello() {
      // Fixed reply that lets a client check the service is reachable without touching the
      // database or the command encryption.
      return "Hello";
    }

    #region DB-Update

    /// <summary>
    /// Upgrades the schema step by step until GetCurrentDBVersion reports targetVersion. Versions
    /// 3.1 and 4.0 both run the embedded UpdateStructure_4n0_1 script, after which the version is
    /// read again; any other version ends the method without changes. Example: a database at "3.1"
    /// runs the script once, and the loop stops when the next read returns "4.0.1".
    /// </summary>
    private void UpdateDB() {
      const string targetVersion = "4.0.1";

      try {
        var db = new EprdEditDBHandler();
        try {
          db.OpenDB();
          var dbVersion = db.GetCurrentDBVersion();

          while (dbVersion != targetVersion) {
            switch (dbVersion) {
              // The loop condition already excludes the target version, so this label only states
              // that 4.0.1 needs no step.
              case "4.0.1":
                break;
              case "3.1":
              case "4.0":
                var updtScript = Properties.Resources.UpdateStructure_4n0_1;
                db.ExecuteScript(updtScript);
                break;

              default:
                // A version not listed above, such as one newer than the target, returns without
                // error, and the finally block still closes the connection.
                return;
            }
            // Reading the version again after each script lets the next iteration decide whether
            // another step is needed or the target has been reached.
            dbVersion = db.GetCurrentDBVersion();
          }
        }
        finally {
          // CloseDB runs on every path, including the early return from the default case and an
          // exception thrown by a script.
          db.CloseDB(true);
        }
      }
      catch (Exception ex) {
        Trace.WriteLine(AppFunctions.GetTraceMessage("ERROR", "Fehler beim Datenbankupdate.\r\n" + AppFunctions.GetExceptionText(ex)));
        // The detailed exception text goes only to the trace. Callers get a generic exception that
        // does not carry the original as its inner exception.
        throw new Exception("Fehler beim Datenbank-Update.");
      }
    }
    #endregion


    #region Service-Online-Funktionen

    /// <summary>
    /// Reports the database schema version and the executing assembly's version. Failures such as
    /// an unreachable database do not throw: the exception text goes into ErrorMessage and the
    /// partly filled model is still returned.
    /// </summary>
    public InfoModel Info() {
      var infoModel = new InfoModel();
      try {
        var db = new EprdEditDBHandler();
        try {
          db.OpenDB();
          infoModel.DbVersion = db.GetCurrentDBVersion();
          // ServiceVersion is set only after GetCurrentDBVersion succeeds, so on a database error
          // both version fields stay unset and only ErrorMessage is filled.
          infoModel.ServiceVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }
        finally {
          // The connection is closed before the model is returned, whether the reads succeeded or
          // threw.
          db.CloseDB(true);
        }

        return infoModel;
      }
      catch (Exception ex) {
        infoModel.ErrorMessage = AppFunctions.GetExceptionText(ex);
        return infoModel;
      }
    }
    #endregion

    private void WriteLog(string logEntry) {
    }


    #region ExecuteCommand

    /// <summary>
    /// Single entry point for every command, and it always returns a serialized JsonResult. Status
    /// 0 with "OK" means success, 1 is used for warnings and 2 for errors. A result returned by a
    /// handler is encrypted with the key from DecryptCommand before serialization. When
    /// deserialization, decryption, dispatch or encryption throws, the catch returns a status 2
    /// result instead.
    /// </summary>
    public string ExecuteCommand(string jsonCommand) {
      try {
        WriteLog("\r\nEingehendes Kommando:\r\n");
        WriteLog(jsonCommand);

        // Malformed JSON throws here and ends in the outer catch. The decryption step that follows
        // works on the deserialized command and yields the key that EncryptResult uses for the
        // reply, so request and reply share one key.
        var cmd = JsonConvert.DeserializeObject<JsonCommand>(jsonCommand);

        // Kommando entschlüsseln
        string key = CommandHelper.DecryptCommand(cmd);

        WriteLog("\r\nDeserialisiertes Kommando:");
        WriteLog(String.Format("Name = {0}, Version = {1}, Key = {2}, Param = {3}", cmd.CommandName, cmd.Version, cmd.Key, cmd.Param));

        JsonResult jsonResult;

        // ToUpper makes command names case-insensitive; for example, "login" and "Login" both
        // reach HandleLoginCommand. A null CommandName throws here and ends in the outer catch.
        switch (cmd.CommandName.ToUpper()) {
          case "TESTCOMMAND":
            jsonResult = HandleTestCommand(cmd);
            break;
          case "LOGIN":
            jsonResult = HandleLoginCommand(cmd);
            break;
          case "SEARCH_CASES_WORK":
            // The case search commands share one handler and differ only in the status list string
            // passed to the database query; for example, SEARCH_CASES_FOR_TRANSFER passes "(3,6)".
            // The same list strings are reused for revocations and disclosures.
            jsonResult = HandleSearchCasesCommand(cmd, "(1,2,4)");
            break;
          case "SEARCH_CASES_FOR_TRANSFER":
            jsonResult = HandleSearchCasesCommand(cmd, "(3,6)");
            break;
          case "SEARCH_CASES_ARCHIVE":
            jsonResult = HandleSearchCasesCommand(cmd, "(5)");
            break;
          case "SEARCH_CASES_LOCKED":
            jsonResult = HandleSearchCasesCommand(cmd, "(8)");
            break;
          case "SEARCH_CASES_REVERSED":
            jsonResult = HandleSearchCasesCommand(cmd, "(7)");
            break;
          case "GET_KEYS":
            jsonResult = HandleGetKeysCommand(cmd);
            break;
          case "GET_TYPISTS":
            jsonResult = HandleGetTypistsCommand(cmd);
            break;
          case "GET_SURGEONS":
            jsonResult = HandleGetSurgeonsCommand(cmd);
            break;
          case "SEARCH_PRODUCT":
            jsonResult = HandleSearchProductCommand(cmd);
            break;
          case "GET_EPRD_CASE":
            jsonResult = HandleGetEprdCaseCommand(cmd);
            break;
          case "GET_EPRD_CASE_FOR_KIS_CASE_NR":
            jsonResult = HandleGetEprdCaseForKisCaseNrCommand(cmd);
            break;
          case "INSERT_EPRD_CASE":
            jsonResult = HandleInsertEprdCaseCommand(cmd);
            break;
          case "UPDATE_EPRD_CASE":
            jsonResult = HandleUpdateEprdCaseCommand(cmd);
            break;
          case "DELETE_EPRD_CASE":
            jsonResult = HandleDeleteEprdCaseCommand(cmd);
            break;
          case "DO_EPRD_PLAUSICHECK":
            jsonResult = HandleDoEprdPlausiCheckCommand(cmd);
            break;
          case "LOCK_EPRD_CASE":
            jsonResult = HandleLockEprdCaseCommand(cmd);
            break;
          case "CHANGE_EPRD_CASE_STATE":
            jsonResult = HandleChangeEprdCaseStateCommand(cmd);
            break;
          case "SEND_EPRD_CASE":
            jsonResult = HandleSendEprdCaseCommand(cmd);
            break;
          case "REVERSE_EPRD_CASE":
            jsonResult = HandleReverseEprdCaseCommand(cmd);
            break;
          case "GET_EPRD_CASES_FOR_TRANSFER":
            jsonResult = HandleGetEprdCasesForTransferCommand(cmd);
            break;
          case "SEARCH_INTERNAL_ARTICLES":
            jsonResult = HandleSearchInternalArticlesCommand(cmd);
            break;
          case "INTERNAL_PRODUCT_EXISTS":
            jsonResult = HandleInternalProductExistsCommand(cmd);
            break;
          case "INSERT_INTERNAL_PRODUCT":
            jsonResult = HandleInsertInternalProductCommand(cmd);
            break;
          case "UPDATE_INTERNAL_PRODUCT":
            jsonResult = HandleUpdateInternalProductCommand(cmd);
            break;
          case "DELETE_INTERNAL_PRODUCT":
            jsonResult = HandleDeleteInternalProductCommand(cmd);
            break;
          case "GET_INTERNAL_PRODUCT":
            jsonResult = HandleGetInternalProductCommand(cmd);
            break;
          case "SEARCH_USERS":
            jsonResult = HandleSearchUsersCommand(cmd);
            break;
          case "GET_USER_FOR_USERNAME":
            jsonResult = HandleGetUserForUserNameCommand(cmd);
            break;
          case "INSERT_USER":
            jsonResult = HandleInsertUserCommand(cmd);
            break;
          case "UPDATE_USER":
            jsonResult = HandleUpdateUserCommand(cmd);
            break;
          case "DELETE_USER":
            jsonResult = HandleDeleteUserCommand(cmd);
            break;
          case "GET_MANDANT":
            jsonResult = HandleGetMandantCommand(cmd);
            break;
          case "INSERT_MANDANT":
            jsonResult = HandleInsertMandantCommand(cmd);
            break;
          case "UPDATE_MANDANT":
            jsonResult = HandleUpdateMandantCommand(cmd);
            break;
          case "SEARCH_SURGEONS":
            jsonResult = HandleSearchSurgeonsCommand(cmd);
            break;
          case "INSERT_SURGEON":
            jsonResult = HandleInsertSurgeonCommand(cmd);
            break;
          case "UPDATE_SURGEON":
            jsonResult = HandleUpdateSurgeonCommand(cmd);
            break;
          case "DELETE_SURGEON":
            jsonResult = HandleDeleteSurgeonCommand(cmd);
            break;
          case "GET_SURGEON_FOR_ID":
            jsonResult = HandleGetSurgeonForIdCommand(cmd);
            break;
          // EprdRevocation Methoden
          case "SEARCH_REVOCATIONS_WORK":
            // Revocation searches reuse the case status lists for work, transfer and archive.
            // Revocations have no locked or reversed search variants.
            jsonResult = HandleSearchRevocationsCommand(cmd, "(1,2,4)");
            break;
          case "SEARCH_REVOCATIONS_FOR_TRANSFER":
            jsonResult = HandleSearchRevocationsCommand(cmd, "(3,6)");
            break;
          case "SEARCH_REVOCATIONS_ARCHIVE":
            jsonResult = HandleSearchRevocationsCommand(cmd, "(5)");
            break;
          case "INSERT_REVOCATION":
            jsonResult = HandleInsertRevocationCommand(cmd);
            break;
          case "UPDATE_REVOCATION":
            jsonResult = HandleUpdateRevocationCommand(cmd);
            break;
          case "DELETE_REVOCATION":
            jsonResult = HandleDeleteRevocationCommand(cmd);
            break;
          case "GET_REVOCATION_FOR_ID":
            jsonResult = HandleGetRevocationForIdCommand(cmd);
            break;
          case "SEND_REVOCATION":
            jsonResult = HandleSendRevocationCommand(cmd);
            break;
          // EprdDisclosure Methoden
          case "SEARCH_DISCLOSURES_WORK":
            // Disclosure searches use the same three status lists as revocations.
            jsonResult = HandleSearchDisclosuresCommand(cmd, "(1,2,4)");
            break;
          case "SEARCH_DISCLOSURES_FOR_TRANSFER":
            jsonResult = HandleSearchDisclosuresCommand(cmd, "(3,6)");
            break;
          case "SEARCH_DISCLOSURES_ARCHIVE":
            jsonResult = HandleSearchDisclosuresCommand(cmd, "(5)");
            break;
          case "INSERT_DISCLOSURE":
            jsonResult = HandleInsertDisclosureCommand(cmd);
            break;
          case "UPDATE_DISCLOSURE":
            jsonResult = HandleUpdateDisclosureCommand(cmd);
            break;
          case "DELETE_DISCLOSURE":
            jsonResult = HandleDeleteDisclosureCommand(cmd);
            break;
          case "SEND_DISCLOSURE":
            jsonResult = HandleSendDisclosureCommand(cmd);
            break;
          case "GET_DISCLOSURE_FOR_ID":
            jsonResult = HandleGetDisclosureForIdCommand(cmd);
            break;
          default:
            // An unknown name still produces a regular status 2 result, which goes through
            // EncryptResult like any handler result.
            jsonResult = new JsonResult(2, "Error: Unbekanntes Kommando -> " + cmd.CommandName, "");
            break;
        }

        // Runs after the handler and before serialization, using the key returned by
        // DecryptCommand. Its return value is not used.
        CommandHelper.EncryptResult(jsonResult, key);

        string json = JsonConvert.SerializeObject(jsonResult);

        WriteLog("\r\nSerialisiertes Result:");
        WriteLog(json);

        return json;
      }
      catch (Exception ex) {
        // The key variable is declared inside the try block, so this path serializes the error
        // result without calling EncryptResult.
        var errorResult = new JsonResult(2, "Fehler beim Ausführen eines Kommandos!", AppFunctions.GetExceptionText(ex));
        return JsonConvert.SerializeObject(errorResult);
      }
    }

    /// <summary>
    /// Converts a database FallModel, with its Operationen and their OPArtikel, into the contract
    /// EprdCaseModel tree. A null input returns null. Nullable database flags get defaults when the
    /// column is null: AssentStat, Valid and Transfered become 0, and ActiveFlag becomes 1.
    /// </summary>
    private EprdCaseModel MapDbCaseModelToCaseModel(FallModel fallModel) {
      if (fallModel == null) {
        return null;
      }

      var caseModel = new EprdCaseModel {
        Id = fallModel.Id,
        FkTypist = fallModel.FkErfasser,
        State = fallModel.Status,
        CreationTS = fallModel.ErstelltAm,
        ChangeTS = fallModel.GeaendertAm,
        ReleaseTS = fallModel.FreigegebenAm,
        TransferTS = fallModel.GesendetAm,
        EntryDate = fallModel.AufnDatum,
        SetId = fallModel.SatzId,
        Version = fallModel.Version,
        KISCaseNr = fallModel.KhIntKennz,
        InsuranceInstitutionNr = fallModel.KKPat,
        InsuranceNr = fallModel.VNrPat,
        Birthday = fallModel.GebDatumPat,
        SexCode = fallModel.Geschlecht_Code,
        Title = fallModel.Titel,
        Name = fallModel.Nachname,
        FirstName = fallModel.Vorname,
        Street = fallModel.Strasse,
        Zip = fallModel.PLZ,
        Town = fallModel.Ort,
        AssentReg = fallModel.EwReg,
        AssentSave = fallModel.EwSpei,
        AssentWarn = fallModel.EwFrueh,
        AssentStat = fallModel.EwKhAw ?? 0,
        Info = fallModel.Info,
        Valid = fallModel.Valide ?? 0,
        ActiveFlag = fallModel.Active_Flag ?? 1,
        Transfered = fallModel.Uebertragen ?? 0,
        Height = fallModel.KoerperGroesse,
        Weight = fallModel.KoerperGewicht
      };

      // Nested loops copy each operation and then each of its articles in the order the database
      // model holds them. Surgeries and Articles are added to directly, so the model types must
      // create these lists themselves.
      foreach (var operationModel in fallModel.Operationen) {
        var surgeryModel = new SurgeryModel {
          Id = operationModel.Id,
          FkCase = operationModel.FkEprdFall,
          Number = operationModel.OPNummer,
          SurgeryDate = operationModel.OPDatum,
          JointCode = operationModel.Gelenk_Code,
          SideCode = operationModel.Seite_Code,
          SurgeryTypeCode = operationModel.ArtEingriff_Code,
          PreOpCode = operationModel.VorOP_Code,
          ReOpCode = operationModel.Wechselgrund_Code,
          TwiceTimeChange = operationModel.ZweiZeitWechsel,
          SurgeonTitle = operationModel.ArztTitel,
          SurgeonName = operationModel.ArztNachname,
          SurgeonFirstname = operationModel.ArztVorname,
          Comment = operationModel.Freitext
        };

        foreach (var artikelModel in operationModel.OPArtikel) {
          var surgeryArticleModel = new SurgeryArticleModel {
            Id = artikelModel.Id,
            FkSurgery = artikelModel.FkEprdOperation,
            PositionNr = artikelModel.LfdNr,
            ArticleNr = artikelModel.ArtikelNr,
            ArticleTypeCode = artikelModel.ArtikelTyp_Code,
            ProducerCode = artikelModel.Hersteller_Code,
            Description = artikelModel.Bezeichnung,
            Lot = artikelModel.Charge,
            Amount = artikelModel.Menge,
            UnitCode = artikelModel.Einheit_Code,
            SerialNr = artikelModel.SerienNr
          };
          surgeryModel.Articles.Add(surgeryArticleModel);
        }

        caseModel.Surgeries.Add(surgeryModel);
      }

      return caseModel;
    }

    /// <summary>
    /// Maps one contract article back to an OPArtikelModel field by field, keeping Id and FkSurgery
    /// as given.
    /// </summary>
    private OPArtikelModel MapSurgeryArticleModelToDbSurgeryArticleModel(SurgeryArticleModel model) {
      return new OPArtikelModel {
        Id = model.Id,
        FkEprdOperation = model.FkSurgery,
        LfdNr = model.PositionNr,
        ArtikelNr = model.ArticleNr,
        ArtikelTyp_Code = model.ArticleTypeCode,
        Hersteller_Code = model.ProducerCode,
        Bezeichnung = model.Description,
        Charge = model.Lot,
        Menge = model.Amount,
        Einheit_Code = model.UnitCode,
        SerienNr = model.SerialNr
      };
    }

    /// <summary>
    /// Builds an OperationModel and adds each of its articles through
    /// MapSurgeryArticleModelToDbSurgeryArticleModel, keeping the article order.
    /// </summary>
    private OperationModel MapSurgeryModelToDbSurgeryModel(SurgeryModel model) {
      var operationModel = new OperationModel {
        Id = model.Id,
        FkEprdFall = model.FkCase,
        OPNummer = model.Number,
        OPDatum = model.SurgeryDate,
        Gelenk_Code = model.JointCode,
        Seite_Code = model.SideCode,
        ArtEingriff_Code = model.SurgeryTypeCode,
        VorOP_Code = model.PreOpCode,
        Wechselgrund_Code = model.ReOpCode,
        ZweiZeitWechsel = model.TwiceTimeChange,
        ArztTitel = model.SurgeonTitle,
        ArztVorname = model.SurgeonFirstname,
        ArztNachname = model.SurgeonName
      };

      foreach (var articleModel in model.Articles) {
        operationModel.OPArtikel.Add(MapSurgeryArticleModelToDbSurgeryArticleModel(articleModel));
      }

      return operationModel;
    }

    /// <summary>
    /// Maps a contract case into a FallModel together with its operations. GesendetAm is always
    /// null and Uebertragen always 0 in the result, whatever the incoming model holds.
    /// </summary>
    private FallModel MapCaseModelToDbCaseModel(EprdCaseModel model) {
      var fallModel = new FallModel {
        Id = model.Id,
        FkErfasser = model.FkTypist,
        ErstelltAm = model.CreationTS,
        GeaendertAm = model.ChangeTS,
        FreigegebenAm = model.ReleaseTS,
        GesendetAm = null,
        Status = model.State,
        SatzId = model.SetId,
        Version = model.Version,
        AufnDatum = model.EntryDate,
        KhIntKennz = model.KISCaseNr,
        KKPat = model.InsuranceInstitutionNr,
        VNrPat = model.InsuranceNr,
        GebDatumPat = model.Birthday,
        Geschlecht_Code = model.SexCode,
        EwReg = model.AssentReg,
        EwFrueh = model.AssentWarn,
        EwSpei = model.AssentSave,
        EwKhAw = model.AssentStat,
        Info = model.Info,
        Titel = model.Title,
        Vorname = model.FirstName,
        Nachname = model.Name,
        Strasse = model.Street,
        PLZ = model.Zip,
        Ort = model.Town,
        Valide = model.Valid,
        Active_Flag = model.ActiveFlag,
        Uebertragen = 0,
        KoerperGroesse = model.Height,
        KoerperGewicht = model.Weight
      };

      foreach (var surgeryModel in model.Surgeries) {
        fallModel.Operationen.Add(MapSurgeryModelToDbSurgeryModel(surgeryModel));
      }

      return fallModel;
    }

    /// <summary>
    /// Turns each SchluesselModel and its SchluesselWerte into a KeyModel with KeyValueModel
    /// entries. An empty input list yields an empty list, while a null input throws in the foreach.
    /// </summary>
    private List<KeyModel> MapDbKeyModelToKeyModel(List<SchluesselModel> schluessel) {
      List<KeyModel> rc = new List<KeyModel>();
      foreach (var key in schluessel) {
        var keyModel = new KeyModel {Id = key.Id, Name = key.Name};
        foreach (var valModel in key.SchluesselWerte) {
          var keyValModel = new KeyValueModel {
            Id = valModel.Id,
            FkKey = valModel.FkSchluessel,
            Code = valModel.Code,
            Description = valModel.Bezeichnung
          };
          keyModel.KeyValues.Add(keyValModel);
        }
        rc.Add(keyModel);
      }
      return rc;
    }

    /// <summary>
    /// Only Id, Name, Benutzer and Gesperrt are copied for each typist; an empty input gives an
    /// empty list.
    /// </summary>
    private List<TypistModel> MapDbTypistsModelToTypistsModel(List<ErfasserModel> erfasser) {
      List<TypistModel> rc = new List<TypistModel>();
      foreach (var typist in erfasser) {
        var typModel = new TypistModel {Id = typist.Id, Name = typist.Name, User = typist.Benutzer, Locked = typist.Gesperrt};
        rc.Add(typModel);
      }
      return rc;
    }

    /// <summary>
    /// Copies Id, Titel, Nachname and Vorname of each surgeon into a SurgeonModel, in input order.
    /// </summary>
    private List<SurgeonModel> MapDbSurgeonsModelToSurgeonsModel(List<OperateurModel> operateure) {
      List<SurgeonModel> rc = new List<SurgeonModel>();
      foreach (var surgeon in operateure) {
        var surgeonModel = new SurgeonModel {Id = surgeon.Id, Title = surgeon.Titel, Name = surgeon.Nachname, Firstname = surgeon.Vorname};
        rc.Add(surgeonModel);
      }
      return rc;
    }

    /// <summary>
    /// Echo command for checking the encrypted round trip. It parses Param as ParamTestModel, logs
    /// the first dictionary entry and returns status 1 with Param unchanged. An empty
    /// DictionaryValue makes First() throw, which becomes a status 2 result.
    /// </summary>
    private JsonResult HandleTestCommand(JsonCommand jsonCommand) {
      try {
        var paramTestModel = JsonConvert.DeserializeObject<ParamTestModel>(jsonCommand.Param);

        WriteLog("\r\nDeserialisierte Kommando-Parameter:");
        WriteLog(String.Format("IntVal = {0}, DoubleVal = {1}, DateTime = {2}, DicParam1.Key = {3}, ", 
                                paramTestModel.IntValue, paramTestModel.DoubleValue, paramTestModel.DateTimeValue, paramTestModel.DictionaryValue.First().Key) +
                                "DicParam1.Value = " + paramTestModel.DictionaryValue.First().Value + "\r\n");

        var result = new JsonResult(1, "Warnung!", "Parameter unvollständig") {Param = jsonCommand.Param};
        return result;
      }
      catch (Exception ex) {
        var result = new JsonResult(2, "Fehler beim Ausführen des Kommandos: " + jsonCommand.CommandName, AppFunctions.GetExceptionText(ex));
        return result;
      }
    }

    /// <summary>
    /// Checks a user name and password against the stored typist. If Read() is below 0, the lookup
    /// failed and its error text is returned. A result of 0 (no user) and a locked user get the
    /// same message as a wrong password, so the reply does not tell which check failed. On success,
    /// Param holds a serialized LoginResultModel.
    /// </summary>
    private JsonResult HandleLoginCommand(JsonCommand jsonCommand) {
      try {
        var loginModel = JsonConvert.DeserializeObject<LoginModel>(jsonCommand.Param);
        WriteLog("\r\nDeserialisierte Kommando-Parameter:");
        WriteLog("LoginModel = " + loginModel.ToInfoString() + "\r\n");

        // The server model is looked up by user name only; the password from the request is used
        // after the read succeeds.
        var login = new TypistModelServer {User = loginModel.UserName};        
        var readRc = login.Read();

        if (readRc < 0) {
          var result = new JsonResult(2, "Fehler beim Ausführen des Kommandos: " + jsonCommand.CommandName,
                                      login.LastErrorMessage + "\r\n" + login.LastErrorMessageDetails);
          return result;
        }

        if (readRc == 0 || login.Locked == 1) {
          var rslt = new JsonResult(2, "Benutzername oder Passwort unzulässig!", "");
          return rslt;
        }

        // Compares the stored login.Password with the password sent in the request through
        // ValidateSaltedMD5Hash. A mismatch gives the same reply as an unknown user.
        if (!CipherFunctions.ValidateSaltedMD5Hash(login.Password, loginModel.Password)) {
          var rslt = new JsonResult(2, "Benutzername oder Passwort unzulässig!", "");
          return rslt;
        }

        // LoginTime is the server's local clock at the moment the check passed, and DisplayName
        // comes from the stored record rather than the request.
        var loginResult = new LoginResultModel {
          UserId = login.Id,
          UserName = loginModel.UserName,
          DisplayName = login.Name,
          LoginTime = DateTime.Now
        };
        // Each role code with its description from the server model is passed on to the reply's
        // Roles.
        foreach (var roleDescr in login.RoleCodes) {
          loginResult.Roles.Add(roleDescr.Key, roleDescr.Value);
        }

        var jsonResult = new JsonResult(0, "OK", null) {Param = JsonConvert.SerializeObject(loginResult)};
        return jsonResult;
      }
      catch (Exception ex) {
        var result = new JsonResult(2, "Fehler beim Ausführen des Kommandos: " + jsonCommand.CommandName, AppFunctions.GetExceptionText(ex));
        return result;
      }
    }

    /// <summary>
    /// Param is a JSON string used as the key name filter. The whole KeyListModelServer, as filled
    /// by Read, is serialized into the reply.
    /// </summary>
    private JsonResult HandleGetKeysCommand(JsonCommand jsonCommand) {
      try {
        var keyListFilter = JsonConvert.DeserializeObject<string>(jsonCommand.Param);
        WriteLog("\r\nDeserialisierte Kommando-Parameter:");
        WriteLog("KeyFilter = " + keyListFilter + "\r\n");

        var keyListModel = new KeyListModelServer {KeyNameFilter = keyListFilter};

        int rc = keyListModel.Read();
        if (rc < 0) {
          var result = new JsonResult(2, "Fehler beim Ausführen des Kommandos: " + jsonCommand.CommandName,
                                      keyListModel.LastErrorMessage + "\r\n" + keyListModel.LastErrorMessageDetails);
          return result;
        }


        var jsonResult = new JsonResult(0, "OK", null) {Param = JsonConvert.SerializeObject(keyListModel)};
        return jsonResult;
      }
      catch (Exception ex) {
        var result = new JsonResult(2, "Fehler beim Ausführen des Kommandos: " + jsonCommand.CommandName, AppFunctions.GetExceptionText(ex));
        return result;
      }
    }

    /// <summary>
    /// Returns all typists. The name filter is read from Param but only echoed as detail text when
    /// the list is empty; it does not narrow the query.
    /// </summary>
    private JsonResult HandleGetTypistsCommand(JsonCommand jsonCommand) {
      try {
        var typistNameFilter = JsonConvert.DeserializeObject<string>(jsonCommand.Param);
        WriteLog("\r\nDeserialisierte Kommando-Parameter:");

        var db = new EprdEditDBHandler();
        // OpenDB sits outside the inner try, so CloseDB runs only once the connection has opened.
        // An OpenDB failure goes straight to the outer catch. The other handlers that open the
        // database follow the same pattern.
        db.OpenDB();
        List<ErfasserModel> erfasser;
        try {
          erfasser = db.GetAlleErfasser();
        }
        finally {
          db.CloseDB(true);
        }

        // A null or empty list is reported as status 2 rather than as an empty success.
        if (erfasser == null || !erfasser.Any()) {
          var result = new JsonResult(2, "Es wurden keine Erfasser gefunden!", typistNameFilter ?? "");
          return result;
        }

        // Mapping happens after the connection is closed, so only the list already read is used.
        var typistList = MapDbTypistsModelToTypistsModel(erfasser);

        var jsonResult = new JsonResult(0, "OK", null) {Param = JsonConvert.SerializeObject(typistList)};
        return jsonResult;
      }
      catch (Exception ex) {
        var result = new JsonResult(2, "Fehler beim Ausführen des Kommandos: " + jsonCommand.CommandName, AppFunctions.GetExceptionText(ex));
        return result;
      }
    }

    /// <summary>
    /// Returns all surgeons without reading Param. Unlike GET_TYPISTS, an empty list is a success
    /// with an empty JSON array, while a null list makes the mapping's foreach throw and ends as
    /// status 2.
    /// </summary>
    private JsonResult HandleGetSurgeonsCommand(JsonCommand jsonCommand) {
      try {
        WriteLog("\r\nDeserialisierte Kommando-Parameter:");

        var db = new EprdEditDBHandler();
        db.OpenDB();
        List<OperateurModel> operateure;
        try {
          operateure = db.GetAlleOperateure();
        }
        finally {
          db.CloseDB(true);
        }

        var surgeonList = MapDbSurgeonsModelToSurgeonsModel(operateure);

        var jsonResult = new JsonResult(0, "OK", null) {Param = JsonConvert.SerializeObject(surgeonList)};
        return jsonResult;
      }
      catch (Exception ex) {
        var result = new JsonResult(2, "Fehler beim Ausführen des Kommandos: " + jsonCommand.CommandName, AppFunctions.GetExceptionText(ex));
        return result;
      }
    }

    /// <summary>
    /// Searches the internal article tables for refNr and builds a ProductSearchResModel. On
    /// success it returns true with a possibly empty Products list. On any exception it stores a
    /// wrapped exception in LastException, sets res to null and returns false. ProductNumber is the
    /// first ident flagged IsPrim == 1, or null when none is flagged.
    /// </summary>
    private bool FindInternalProducts(string refNr, out ProductSearchResModel res) {
      try {
        res = new ProductSearchResModel();

        var db = new EprdEditDBHandler();
        db.OpenDB();
        try {
          var artModels = db.FindIntArtikel(refNr);
          // A null list from FindIntArtikel makes Any() throw, which ends in the catch with res
          // set to null.
          if (artModels.Any()) {
            foreach (var model in artModels) {
              var prod = new ProductModel {
                Id = model.Id,
                ProducerCode = model.Hersteller_Code,
                Producer = model.Hersteller,
                ProductTypeCode = model.ArtikelTyp_Code,
                ProductType = model.ArtikelTyp,
                ProductName = model.Bezeichnung,
                ProductNumber = model.Idents.FirstOrDefault(x => x.IsPrim == 1)?.Ident
              };
              // Every ident, primary or not, is also listed in Idents, so the primary one appears
              // twice: once as ProductNumber and once in this list.
              foreach (var identModel in model.Idents) {
                var prodIdent = new ProductIdentModel {
                  Ident = identModel.Ident,
                  IsPrimary = identModel.IsPrim
                };
                prod.Idents.Add(prodIdent);
              }
              res.Products.Add(prod);
            }
          }
        }
        finally {
          // The connection is closed before true is returned, and also when the search throws.
          db.CloseDB(true);
        }
        return true;
      }
      catch (Exception ex) {
        LastException = new Exception("Fehler bei der Suche nach internen Artikeln.\r\n", ex);
        res = null;
        return false;
      }
    }

    /// <summary>
    /// Überprüfung der Hersteller
    /// </summary>
    private void CheckProductProducers(ProductSearchResModel model) {
      // Runs in the background and is not awaited, so the search reply can go out before any
      // producer is added, and errors only reach the trace. For each product it opens its own
      // connection, loads the key named "Hersteller" and adds product.ProducerCode with
      // product.Producer as a new value unless that code is already present. When that key is not
      // found exactly once, nothing is added.
      Task.Run(() => {
        try {
          foreach (var product in model.Products) {
            var db = new EprdEditDBHandler();
            db.OpenDB();
            try {
              List<SchluesselModel> keyModel = db.GetSchluessel("Hersteller");
              if (keyModel.Count == 1) {
                if (keyModel.First().SchluesselWerte.Any(x => x.Code == product.ProducerCode)) {
                  // continue leaves the try block, so the finally still closes this product's
                  // connection before the next one is opened.
                  continue;
                }

                // The new value is added under the Id of the single "Hersteller" key, using the
                // code and name the external service reported.
                db.AddSchluesselWert(keyModel.First().Id, product.ProducerCode, product.Producer);
              }
            }
            finally {
              db.CloseDB(true);
            }
          }
        }
        catch (Exception ex) {
          Trace.WriteLine(AppFunctions.GetTraceMessage("ERROR", AppFunctions.GetExceptionText(ex)));
        }
      });
    }

    /// <summary>
    /// Queries the article service at the current primary address. It returns true with the
    /// service's result, even when nothing was found, and hands results with found products to
    /// CheckProductProducers. On failure it records the exception, traces it, swaps the primary and
    /// failover addresses and returns false with res set to null.
    /// </summary>
    private bool FindExternalProducts(string refNr, out ProductSearchResModel res) {
      try {
        var svh = new ArtServiceHandler(ConfigEntries["PrimaryArticleService"]);
        res = svh.FindArtikel(refNr);
        if (res.FoundProducts > 0) {
          CheckProductProducers(res);
        }
        return true;
      }
      catch (Exception ex) {
        LastException = ex;
        Trace.WriteLine(AppFunctions.GetTraceMessage("ERROR", "Fehler bei der Artikelsuche auf " + ConfigEntries["PrimaryArticleService"] + "\r\n" +
                                                              AppFunctions.GetExceptionText(ex)));

        #region Umschwenken auf FailoverArticleService

        var primaryService = ConfigEntries["PrimaryArticleService"];
        var failoverService = ConfigEntries["FailoverArticleService"];

        // The swap is permanent for this instance, so the next call, including the retry in
        // HandleSearchProductCommand, goes to the former failover address. Example: primary A and
        // failover B; A fails and B becomes primary; if B also fails, they swap back to A.
        ConfigEntries["PrimaryArticleService"] = failoverService;
        ConfigEntries["FailoverArticleService"] = primaryService;

        #endregion

        res = null;
        return false;
      }
    }

    /// <summary>
    /// Looks up a product by the search text. The external service is tried at most twice: the
    /// second try runs only if the first returned false, and because of the swap in
    /// FindExternalProducts it goes to the other address. If an external try succeeded but found
    /// nothing and OnlyExternal is false, the internal tables are searched next.
    /// </summary>
    private JsonResult HandleSearchProductCommand(JsonCommand jsonCommand) {
      try {
        var param = JsonConvert.DeserializeObject<SearchProductModel>(jsonCommand.Param);
        WriteLog("\r\nDeserialisierte Kommando-Parameter:");
        WriteLog("SearchProductModel = " + param.ToInfoString() + "\r\n");

        // The continuation lambdas capture resParam, so each out argument writes straight into
        // this variable, which later steps and the final serialization read.
        ProductSearchResModel resParam = null;

        var task = Task.Run(() => FindExternalProducts(param.SearchText, out resParam))
                       .ContinueWith(x => !x.Result ? FindExternalProducts(param.SearchText, out resParam) : true)
                       .ContinueWith(x => {
                                       // Both external tries failed. A task result of false makes
                                       // the handler throw with LastException as the inner
                                       // exception.
                                       if (!x.Result) {
                                         return false;
                                       }
                                       // A null result from a successful call is replaced by an
                                       // empty model so that FoundProducts and RefNumber can be
                                       // read below.
                                       if (resParam == null) {
                                         resParam = new ProductSearchResModel();
                                       }
                                       // Example: the external search succeeds with 0 products,
                                       // RefNumber is empty and OnlyExternal is false. RefNumber
                                       // becomes the search text, the internal search runs with
                                       // it, and the new result keeps that RefNumber plus the
                                       // external Lot and SerialNumber.
                                       if (resParam.FoundProducts == 0 && !param.OnlyExternal) {
                                         if (string.IsNullOrEmpty(resParam.RefNumber)) {
                                           resParam.RefNumber = param.SearchText;
                                         }
                                         // RefNumber, Lot und SerialNumber der Scan-Auswertung bleiben erhalten
                                         var extRes = resParam;
                                         // On failure, FindInternalProducts has already set
                                         // resParam to null, and false is passed on to the
                                         // handler.
                                         if (!FindInternalProducts(extRes.RefNumber, out resParam)) {
                                           return false;
                                         }
                                         // These three values are copied back because the internal
                                         // search builds a fresh result that does not contain
                                         // them.
                                         resParam.RefNumber = extRes.RefNumber;
                                         resParam.Lot = extRes.Lot;
                                         resParam.SerialNumber = extRes.SerialNumber;
                                         return true;
                                       }
                                       return true;
                                     });

        // Wait blocks the calling thread until the whole chain has finished. An exception inside a
        // continuation surfaces here as an AggregateException and ends in the catch.
        task.Wait();
        if (!task.Result) {
          throw new Exception("Fehler bei der Artikelsuche", LastException);
        }

        var result = new JsonResult(0, "OK", null) {Param = JsonConvert.SerializeObject(resParam)};

        return result;
      }
      catch (Exception ex) {
        var result = new JsonResult(2, "Fehler beim Ausführen des Kommandos: " + jsonCommand.CommandName, AppFunctions.GetExceptionText(ex));
        return result;
      }
    }

    /// <summary>
    /// Shared by the five case search commands. statusFilter comes from ExecuteCommand and is
    /// passed unchanged to GetFaelle. The three field/value pairs and the paging values of
    /// SearchModel are copied into the database SuchModel, and each result row is mapped to a
    /// SearchCaseRowModel.
    /// </summary>
    private JsonResult HandleSearchCasesCommand(JsonCommand jsonCommand, String statusFilter) {
      try {
        var searchCasesParam = JsonConvert.DeserializeObject<SearchModel>(jsonCommand.Param);
        WriteLog("\r\nDeserialisierte Kommando-Parameter:");
        WriteLog("SearchModel = " + searchCasesParam.ToInfoString() + "\r\n");

        var searchResult = new SearchResultModel<SearchCaseRowModel> {FilteredRowsCount = 0};
        var db = new EprdEditDBHandler();
        db.OpenDB();
        try {
          var dbSearchModel = new SuchModel {
            SuchFeld1 = searchCasesParam.SearchField1,
            SuchFeld2 = searchCasesParam.SearchField2,
            SuchFeld3 = searchCasesParam.SearchField3,
            SuchWert1 = searchCasesParam.SearchValue1,
            SuchWert2 = searchCasesParam.SearchValue2,
            SuchWert3 = searchCasesParam.SearchValue3,
            ZeilenProSeite = searchCasesParam.MaxRowsPerPage,
            AnzeigeSeite = searchCasesParam.SelectPage
          };

          var dbResult = db.GetFaelle(dbSearchModel, statusFilter);

          // FilteredRowsCount comes from the database result, not from counting the rows mapped
          // below, so it can differ from Rows.Count.
          searchResult.FilteredRowsCount = dbResult.AnzahlGefilterteZeilen;
          foreach (var dbRow in dbResult.Zeilen) {
            var caseRow = new SearchCaseRowModel {
              Id = dbRow.Id,
              StateKey = dbRow.Status,
              CreationTS = dbRow.ErstelltAm,
              EntryDate = dbRow.AufnDatum,
              Typist = dbRow.Erfasser,
              ClinicCaseId = dbRow.KhIntKennz,
              InsuranceInstitutionNr = dbRow.KKPat,
              PatName = dbRow.PatName,
              SurgeryDate = dbRow.OPDatum,
              InsuranceNr = dbRow.VNrPat,
              AgeOnEntry = dbRow.AlterAufn,
              BirthdayPat = dbRow.GebDatumPat,
              SexKey = dbRow.Geschlecht_Code,
              AssentReg = dbRow.EWReg,
              AssentSave = dbRow.EWSpei,
              AssentWarn = dbRow.EWFrueh,
              AssentStat = dbRow.EWKhAw,
              Transfered = dbRow.Uebertragen
            };

            searchResult.Rows.Add(caseRow);
          }
        }
        finally {
          // The connection is closed before serialization, so a serialization error does not keep
          // it open.
          db.CloseDB(true);
        }

        var jsonResult = new JsonResult(0, "OK", null) {Param = JsonConvert.SerializeObject(searchResult)};
        return jsonResult;
      }
      catch (Exception ex) {
        var result = new JsonResult(2, "Fehler beim Ausführen des Kommandos: " + jsonCommand.CommandName, AppFunctions.GetExceptionText(ex));
        return result;
      }
    }

    /// <summary>
    /// Param is a JSON string holding the case id. Only a negative Read() result counts as an
    /// error; any other result returns the model as it stands after Read.
    /// </summary>
    private JsonResult HandleGetEprdCaseCommand(JsonCommand jsonCommand) {
      try {
        var caseIdFilter = JsonConvert.DeserializeObject<string>(jsonCommand.Param);
        WriteLog("\r\nDeserialisierte Kommando-Parameter:");
        WriteLog("CaseId = " + caseIdFilter + "\r\n");

        var caseModel = new EprdCaseModelServer {Id = caseIdFilter};
        int rc = caseModel.Read();
        if (rc < 0) {
          var result = new JsonResult(2, "Fehler beim Ausführen des Kommandos: " + jsonCommand.CommandName,
                                      caseModel.LastErrorMessage + "\r\n" + caseModel.LastErrorMessageDetails);
          return result;
        }

        var jsonResult = new JsonResult(0, "OK", null) {Param = JsonConvert.SerializeObject(caseModel)};
        return jsonResult;
      }
      catch (Exception ex) {
        var result = new JsonResult(2, "Fehler beim Ausführen des Kommandos: " + jsonCommand.CommandName, AppFunctions.GetExceptionText(ex));
        return result;
      }
    }

    /// <summary>
    /// Looks a case up by its KIS case number instead of its id. As with GET_EPRD_CASE, only a
    /// negative return code counts as an error.
    /// </summary>
    private JsonResult HandleGetEprdCaseForKisCaseNrCommand(JsonCommand jsonCommand) {
      try {
        var kisCaseNr = JsonConvert.DeserializeObject<string>(jsonCommand.Param);
        WriteLog("\r\nDeserialisierte Kommando-Parameter:");
        WriteLog("KisCaseNr = " + kisCaseNr + "\r\n");

        var caseModel = new EprdCaseModelServer();
        int rc = caseModel.ReadForKisCaseNr(kisCaseNr);
        if (rc < 0) {
          var result = new JsonResult(2, "Fehler beim Ausführen des Kommandos: " + jsonCommand.CommandName,
                                      caseModel.LastErrorMessage + "\r\n" + caseModel.LastErrorMessageDetails);
          return result;
        }

        var jsonResult = new JsonResult(0, "OK", null) {Param = JsonConvert.SerializeObject(caseModel)};
        return jsonResult;
      }
      catch (Exception ex) {
        var result = new JsonResult(2, "Fehler beim Ausführen des Kommandos: " + jsonCommand.CommandName, AppFunctions.GetExceptionText(ex));
        return result;
      }
    }

    /// <summary>
    /// Creates a case from the full model in Param. ChangeTS is set to CreationTS first, so a new
    /// case starts with equal creation and change timestamps. The reply carries no data: Param is
    /// the JSON literal null.
    /// </summary>
    private JsonResult HandleInsertEprdCaseCommand(JsonCommand jsonCommand) {
      try {
        var caseModel = JsonConvert.DeserializeObject<EprdCaseModelServer>(jsonCommand.Param);
        WriteLog("\r\nDeserialisierte Kommando-Parameter:");
        WriteLog(String.Format("CaseModel = {0}\r\n", caseModel));

        caseModel.ChangeTS = caseModel.CreationTS;

        int rc = caseModel.Create();
        if (rc < 0) {
          var result = new JsonResult(2, "Fehler beim Ausführen des Kommandos: " + jsonCommand.CommandName,
                                      caseModel.LastErrorMessage + "\r\n" + caseModel.LastErrorMessageDetails);
          return result;
        }

        var jsonResult = new JsonResult(0, "OK", null) {Param = JsonConvert.SerializeObject(null)};
        return jsonResult;
      }
      catch (Exception ex) {
        var result = new JsonResult(2, "Fehler beim Ausführen des Kommandos: " + jsonCommand.CommandName, AppFunctions.GetExceptionText(ex));
        return result;
      }
    }

    /// <summary>
    /// Updates the case as sent. Unlike the insert path, ChangeTS is taken from the client model as
    /// it is.
    /// </summary>
    private JsonResult HandleUpdateEprdCaseCommand(JsonCommand jsonCommand) {
      try {
        var caseModel = JsonConvert.DeserializeObject<EprdCaseModelServer>(jsonCommand.Param);
        WriteLog("\r\nDeserialisierte Kommando-Parameter:");
        WriteLog("CaseModel = " + caseModel.ToInfoString() + "\r\n");


        int rc = caseModel.Update();
        if (rc < 0) {
          var result = new JsonResult(2, "Fehler beim Ausführen des Kommandos: " + jsonCommand.CommandName,
                                      caseModel.LastErrorMessage + "\r\n" + caseModel.LastErrorMessageDetails);
          return result;
        }

        var jsonResult = new JsonResult(0, "OK", null) {Param = JsonConvert.SerializeObject(null)};
        return jsonResult;
      }
      catch (Exception ex) {
        var result = new JsonResult(2, "Fehler beim Ausführen des Kommandos: " + jsonCommand.CommandName, AppFunctions.GetExceptionText(ex));
        return result;
      }
    }

    /// <summary>
    /// Deletes a case by the string id in Param. Unlike the other delete commands, the reply's
    /// Param holds the serialized model as it is after Delete, not null.
    /// </summary>
    private JsonResult HandleDeleteEprdCaseCommand(JsonCommand jsonCommand) {
      try {
        var caseIdFilter = JsonConvert.DeserializeObject<string>(jsonCommand.Param);
        WriteLog("\r\nDeserialisierte Kommando-Parameter:");
        WriteLog("CaseId = " + caseIdFilter + "\r\n");

        var caseModel = new EprdCaseModelServer {Id = caseIdFilter};
        int rc = caseModel.Delete();
        if (rc < 0) {
          var result = new JsonResult(2, "Fehler beim Ausführen des Kommandos: " + jsonCommand.CommandName,
                                      caseModel.LastErrorMessage + "\r\n" + caseModel.LastErrorMessageDetails);
          return result;
        }

        var jsonResult = new JsonResult(0, "OK", null) {Param = JsonConvert.SerializeObject(caseModel)};
        return jsonResult;
      }
      catch (Exception ex) {
        var result = new JsonResult(2, "Fehler beim Ausführen des Kommandos: " + jsonCommand.CommandName, AppFunctions.GetExceptionText(ex));
        return result;
      }
    }

    /// <summary>
    /// Runs the plausibility check on the model from Param without loading anything by id. A
    /// ResultState below 0 is an error whose text is read from caseModel rather than from the
    /// returned object; otherwise the returned object is sent back.
    /// </summary>
    private JsonResult HandleDoEprdPlausiCheckCommand(JsonCommand jsonCommand) {
      try {
        var caseModel = JsonConvert.DeserializeObject<EprdCaseModelServer>(jsonCommand.Param);
        WriteLog("\r\nDeserialisierte Kommando-Parameter:");
        WriteLog("Case = " + caseModel.ToInfoString() + "\r\n");

        var modifiedCase = caseModel.DoPlausiCheck();
        if (modifiedCase.ResultState < 0) {
          var result = new JsonResult(2, "Fehler beim Ausführen des Kommandos: " + jsonCommand.CommandName,
                                      caseModel.LastErrorMessage + "\r\n" + caseModel.LastErrorMessageDetails);
          return result;
        }

        var jsonResult = new JsonResult(0, "OK", null) {Param = JsonConvert.SerializeObject(modifiedCase)};
        return jsonResult;
      }
      catch (Exception ex) {
        var result = new JsonResult(2, "Fehler beim Ausführen des Kommandos: " + jsonCommand.CommandName, AppFunctions.GetExceptionText(ex));
        return result;
      }
    }

    /// <summary>
    /// Locks the case directly through the database handler rather than through a model object. The
    /// parameterless JsonResult gets status 0 only after LockEprdCase returns; an exception skips
    /// that step and the catch builds a status 2 result.
    /// </summary>
    private JsonResult HandleLockEprdCaseCommand(JsonCommand jsonCommand) {
      try {
        var caseIdFilter = JsonConvert.DeserializeObject<string>(jsonCommand.Param);
        WriteLog("\r\nDeserialisierte Kommando-Parameter:");
        WriteLog("CaseId = " + caseIdFilter + "\r\n");

        var jsonResult = new JsonResult();

        var db = new EprdEditDBHandler();
        db.OpenDB();
        try {
          db.LockEprdCase(caseIdFilter);
          jsonResult.Status = 0;
          jsonResult.Message = "OK";
        }
        finally {
          db.CloseDB(true);
        }

        return jsonResult;
      }
      catch (Exception ex) {
        var result = new JsonResult(2, "Fehler beim Ausführen des Kommandos: " + jsonCommand.CommandName, AppFunctions.GetExceptionText(ex));
        return result;
      }
    }

    /// <summary>
    /// Calls ChangeState on the model sent by the client and returns that model as it is after the
    /// call. The JsonResult created first is replaced on both outcomes.
    /// </summary>
    private JsonResult HandleChangeEprdCaseStateCommand(JsonCommand jsonCommand) {
      try {
        var caseModel = JsonConvert.DeserializeObject<EprdCaseModelServer>(jsonCommand.Param);
        WriteLog("\r\nDeserialisierte Kommando-Parameter:");
        WriteLog("CaseModel = " + caseModel.ToInfoString() + "\r\n");

        var jsonResult = new JsonResult();

        int rc = caseModel.ChangeState();
        if (rc < 0) {
          var result = new JsonResult(2, "Fehler beim Ausführen des Kommandos: " + jsonCommand.CommandName,
                                      caseModel.LastErrorMessage + "\r\n" + caseModel.LastErrorMessageDetails);
          return result;
        }

        jsonResult = new JsonResult(0, "OK", null) {Param = JsonConvert.SerializeObject(caseModel)};

        return jsonResult;
      }
      catch (Exception ex) {
        var result = new JsonResult(2, "Fehler beim Ausführen des Kommandos: " + jsonCommand.CommandName, AppFunctions.GetExceptionText(ex));
        return result;
      }
    }

    /// <summary>
    /// Only the id comes from Param, so Read loads the stored case into the model before SendToReg
    /// runs. A negative code from either step returns that step's error text; on success, the model
    /// as it is after sending is returned.
    /// </summary>
    private JsonResult HandleSendEprdCaseCommand(JsonCommand jsonCommand) {
      try {
        var caseIdFilter = JsonConvert.DeserializeObject<string>(jsonCommand.Param);
        WriteLog("\r\nDeserialisierte Kommando-Parameter:");
        WriteLog("CaseId = " + caseIdFilter + "\r\n");

        var jsonResult = new JsonResult();

        var caseModel = new EprdCaseModelServer {Id = caseIdFilter};

        int rc = caseModel.Read();
        if (rc < 0) {
          var result = new JsonResult(2, "Fehler beim Ausführen des Kommandos: " + jsonCommand.CommandName,
                                      caseModel.LastErrorMessage + "\r\n" + caseModel.LastErrorMessageDetails);
          return result;
        }

        rc = caseModel.SendToReg();
        if (rc < 0) {
          var result = new JsonResult(2, "Fehler beim Ausführen des Kommandos: " + jsonCommand.CommandName,
                                      caseModel.LastErrorMessage + "\r\n" + caseModel.LastErrorMessageDetails);
          return result;
        }

        jsonResult = new JsonResult(0, "OK", null) {Param = JsonConvert.SerializeObject(caseModel)};

        return jsonResult;
      }
      catch (Exception ex) {
        var result = new JsonResult(2, "Fehler beim Ausführen des Kommandos: " + jsonCommand.CommandName, AppFunctions.GetExceptionText(ex));
        return result;
      }
    }

    /// <summary>
    /// Same sequence as SEND_EPRD_CASE with Reverse in place of SendToReg: load by id, reverse,
    /// then return the updated model.
    /// </summary>
    private JsonResult HandleReverseEprdCaseCommand(JsonCommand jsonCommand) {
      try {
        var caseIdFilter = JsonConvert.DeserializeObject<string>(jsonCommand.Param);
        WriteLog("\r\nDeserialisierte Kommando-Parameter:");
        WriteLog("CaseId = " + caseIdFilter + "\r\n");

        var jsonResult = new JsonResult();

        var caseModel = new EprdCaseModelServer {Id = caseIdFilter};

        int rc = caseModel.Read();
        if (rc < 0) {
          var result = new JsonResult(2, "Fehler beim Ausführen des Kommandos: " + jsonCommand.CommandName,
                                      caseModel.LastErrorMessage + "\r\n" + caseModel.LastErrorMessageDetails);
          return result;
        }

        rc = caseModel.Reverse();
        if (rc < 0) {
          var result = new JsonResult(2, "Fehler beim Ausführen des Kommandos: " + jsonCommand.CommandName,
                                      caseModel.LastErrorMessage + "\r\n" + caseModel.LastErrorMessageDetails);
          return result;
        }

        jsonResult = new JsonResult(0, "OK", null) {Param = JsonConvert.SerializeObject(caseModel)};

        return jsonResult;
      }
      catch (Exception ex) {
        var result = new JsonResult(2, "Fehler beim Ausführen des Kommandos: " + jsonCommand.CommandName, AppFunctions.GetExceptionText(ex));
        return result;
      }
    }

    /// <summary>
    /// Takes no parameters. GetCasesForTransfer fills resCases, a list of strings, which is
    /// returned as a JSON array; the array is empty when the call adds nothing.
    /// </summary>
    private JsonResult HandleGetEprdCasesForTransferCommand(JsonCommand jsonCommand) {
      try {
        WriteLog("\r\nDeserialisierte Kommando-Parameter:");

        var caseModel = new EprdCaseModelServer();

        var resCases = new List<string>();
        int rc = caseModel.GetCasesForTransfer(resCases);
        if (rc < 0) {
          var result = new JsonResult(2, "Fehler beim Ausführen des Kommandos: " + jsonCommand.CommandName,
                                      caseModel.LastErrorMessage + "\r\n" + caseModel.LastErrorMessageDetails);
          return result;
        }

        var jsonResult = new JsonResult(0, "OK", null) { Param = JsonConvert.SerializeObject(resCases)};

        return jsonResult;
      }
      catch (Exception ex) {
        var result = new JsonResult(2, "Fehler beim Ausführen des Kommandos: " + jsonCommand.CommandName, AppFunctions.GetExceptionText(ex));
        return result;
      }
    }

    /// <summary>
    /// Paged search over internal articles. It uses the same SearchModel-to-SuchModel copy as the
    /// other searches, with no status filter.
    /// </summary>
    private JsonResult HandleSearchInternalArticlesCommand(JsonCommand jsonCommand) {
      try {
        var searchParam = JsonConvert.DeserializeObject<SearchModel>(jsonCommand.Param);
        WriteLog("\r\nDeserialisierte Kommando-Parameter:");
        WriteLog("SearchModel = " + searchParam.ToInfoString() + "\r\n");

        var searchResult = new SearchResultModel<SearchIntArticleRowModel> {FilteredRowsCount = 0};
        var db = new EprdEditDBHandler();
        db.OpenDB();
        try {
          var dbSearchModel = new SuchModel {
            SuchFeld1 = searchParam.SearchField1,
            SuchFeld2 = searchParam.SearchField2,
            SuchFeld3 = searchParam.SearchField3,
            SuchWert1 = searchParam.SearchValue1,
            SuchWert2 = searchParam.SearchValue2,
            SuchWert3 = searchParam.SearchValue3,
            ZeilenProSeite = searchParam.MaxRowsPerPage,
            AnzeigeSeite = searchParam.SelectPage
          };
          var dbResult = db.GetIntArtikel(dbSearchModel);

          // As with the case search, the total comes from the database result rather than from the
          // rows mapped here.
          searchResult.FilteredRowsCount = dbResult.AnzahlGefilterteZeilen;
          foreach (var dbRow in dbResult.Zeilen) {
            var caseRow = new SearchIntArticleRowModel {
              Id = dbRow.Id,
              ArticleTypeCode = dbRow.ArtTypCode,
              ArticleType = dbRow.ArtikelTyp,
              ProducerCode = dbRow.HerstellerCode,
              Producer = dbRow.Hersteller,
              Description = dbRow.Bezeichnung,
              PrimArticleNr = dbRow.PrimArtikelIdent
            };
            searchResult.Rows.Add(caseRow);
          }
        }
        finally {
          db.CloseDB(true);
        }

        var jsonResult = new JsonResult(0, "OK", null) {Param = JsonConvert.SerializeObject(searchResult)};
        return jsonResult;
      }
      catch (Exception ex) {
        var result = new JsonResult(2, "Fehler beim Ausführen des Kommandos: " + jsonCommand.CommandName, AppFunctions.GetExceptionText(ex));
        return result;
      }
    }

    /// <summary>
    /// Asks the database whether an internal article exists for the idents and producer code in
    /// Param. The reply's Param is the JSON literal true or false.
    /// </summary>
    private JsonResult HandleInternalProductExistsCommand(JsonCommand jsonCommand) {
      try {
        var searchProductModel = JsonConvert.DeserializeObject<SearchIntProductModel>(jsonCommand.Param);
        WriteLog("\r\nDeserialisierte Kommando-Parameter:");
        WriteLog("SearchIntProductModel = " + searchProductModel.ToInfoString() + "\r\n");

        bool exists;
        var db = new EprdEditDBHandler();
        db.OpenDB();
        try {
          // Idents.ToArray throws when Idents is null, and that ends as a status 2 result.
          exists = db.IntArtikelExists(searchProductModel.Idents.ToArray(), searchProductModel.ProducerCode);
        }
        finally {
          db.CloseDB(true);
        }

        var jsonResult = new JsonResult(0, "OK", null) {Param = JsonConvert.SerializeObject(exists)};
        return jsonResult;
      }
      catch (Exception ex) {
        var result = new JsonResult(2, "Fehler beim Ausführen des Kommandos: " + jsonCommand.CommandName, AppFunctions.GetExceptionText(ex));
        return result;
      }

    }

    /// <summary>
    /// Creates an internal product from Param. The reply has status 0 and no Param at all, unlike
    /// the case and user commands, which send the literal null.
    /// </summary>
    private JsonResult HandleInsertInternalProductCommand(JsonCommand jsonCommand) {
      try {
        var prodModel = JsonConvert.DeserializeObject<ProductModelServer>(jsonCommand.Param);
        WriteLog("\r\nDeserialisierte Kommando-Parameter:");
        WriteLog("ProductModel = " + prodModel.ToInfoString() + "\r\n");

        int rc = prodModel.Create();
        if (rc < 0) {
          var result = new JsonResult(2, "Fehler beim Ausführen des Kommandos: " + jsonCommand.CommandName,
                                      prodModel.LastErrorMessage + "\r\n" + prodModel.LastErrorMessageDetails);
          return result;
        }

       var jsonResult = new JsonResult(0, "OK", null);
        return jsonResult;
      }
      catch (Exception ex) {
        var result = new JsonResult(2, "Fehler beim Ausführen des Kommandos: " + jsonCommand.CommandName, AppFunctions.GetExceptionText(ex));
        return result;
      }
    }

    /// <summary>
    /// Deletes an internal product by the string id in Param; a negative Delete code returns the
    /// model's error text.
    /// </summary>
    private JsonResult HandleDeleteInternalProductCommand(JsonCommand jsonCommand) {
      try {
        var productIdFilter = JsonConvert.DeserializeObject<string>(jsonCommand.Param);
        WriteLog("\r\nDeserialisierte Kommando-Parameter:");
        WriteLog("ProductId = " + productIdFilter + "\r\n");

        var prodModel = new ProductModelServer{Id = productIdFilter};
        int rc = prodModel.Delete();
        if (rc < 0) {
          var result = new JsonResult(2, "Fehler beim Ausführen des Kommandos: " + jsonCommand.CommandName,
                                      prodModel.LastErrorMessage + "\r\n" + prodModel.LastErrorMessageDetails);
          return result;
        }

        var jsonResult = new JsonResult(0, "OK", null);
        return jsonResult;
      }
      catch (Exception ex) {
        var result = new JsonResult(2, "Fehler beim Ausführen des Kommandos: " + jsonCommand.CommandName, AppFunctions.GetExceptionText(ex));
        return result;
      }
    }

    /// <summary>
    /// Loads an internal product by id and returns the whole ProductModelServer as filled by Read.
    /// </summary>
    private JsonResult HandleGetInternalProductCommand(JsonCommand jsonCommand) {
      try {
        var productIdFilter = JsonConvert.DeserializeObject<string>(jsonCommand.Param);
        WriteLog("\r\nDeserialisierte Kommando-Parameter:");
        WriteLog("ProductId = " + productIdFilter + "\r\n");

        var prodModel = new ProductModelServer {Id = productIdFilter};
        int rc = prodModel.Read();
        if (rc < 0) {
          var result = new JsonResult(2, "Fehler beim Ausführen des Kommandos: " + jsonCommand.CommandName,
                                      prodModel.LastErrorMessage + "\r\n" + prodModel.LastErrorMessageDetails);
          return result;
        }

        var jsonResult = new JsonResult(0, "OK", null) {Param = JsonConvert.SerializeObject(prodModel)};
        return jsonResult;
      }
      catch (Exception ex) {
        var result = new JsonResult(2, "Fehler beim Ausführen des Kommandos: " + jsonCommand.CommandName, AppFunctions.GetExceptionText(ex));
        return result;
      }
    }

    /// <summary>
    /// Updates an internal product from the full model in Param. As with insert, the success reply
    /// carries no Param.
    /// </summary>
    private JsonResult HandleUpdateInternalProductCommand(JsonCommand jsonCommand) {
      try {
        var prodModel = JsonConvert.DeserializeObject<ProductModelServer>(jsonCommand.Param);
        WriteLog("\r\nDeserialisierte Kommando-Parameter:");
        WriteLog("ProductModel = " + prodModel.ToInfoString() + "\r\n");
        
        int rc = prodModel.Update();
        if (rc < 0) {
          var result = new JsonResult(2, "Fehler beim Ausführen des Kommandos: " + jsonCommand.CommandName,
                                      prodModel.LastErrorMessage + "\r\n" + prodModel.LastErrorMessageDetails);
          return result;
        }

        var jsonResult = new JsonResult(0, "OK", null);
        return jsonResult;
      }
      catch (Exception ex) {
        var result = new JsonResult(2, "Fehler beim Ausführen des Kommandos: " + jsonCommand.CommandName, AppFunctions.GetExceptionText(ex));
        return result;
      }
    }

    /// <summary>
    /// Paged user search through GetErfasser. Each row carries only the id, display name, user name
    /// and lock flag.
    /// </summary>
    private JsonResult HandleSearchUsersCommand(JsonCommand jsonCommand) {
      try {
        var searchParam = JsonConvert.DeserializeObject<SearchModel>(jsonCommand.Param);
        WriteLog("\r\nDeserialisierte Kommando-Parameter:");
        WriteLog("SearchModel = " + searchParam.ToInfoString() + "\r\n");

        var searchResult = new SearchResultModel<SearchUserRowModel> {FilteredRowsCount = 0};
        var db = new EprdEditDBHandler();
        db.OpenDB();
        try {
          var dbSearchModel = new SuchModel {
            SuchFeld1 = searchParam.SearchField1,
            SuchFeld2 = searchParam.SearchField2,
            SuchFeld3 = searchParam.SearchField3,
            SuchWert1 = searchParam.SearchValue1,
            SuchWert2 = searchParam.SearchValue2,
            SuchWert3 = searchParam.SearchValue3,
            ZeilenProSeite = searchParam.MaxRowsPerPage,
            AnzeigeSeite = searchParam.SelectPage
          };
          var dbResult = db.GetErfasser(dbSearchModel);

          searchResult.FilteredRowsCount = dbResult.AnzahlGefilterteZeilen;
          foreach (var dbRow in dbResult.Zeilen) {
            var caseRow = new SearchUserRowModel {
              Id = dbRow.Id,
              DisplayName = dbRow.Name,
              UserName = dbRow.Benutzer,
              Locked = dbRow.Gesperrt
            };
            searchResult.Rows.Add(caseRow);
          }
        }
        finally {
          db.CloseDB(true);
        }

        var jsonResult = new JsonResult(0, "OK", null) {Param = JsonConvert.SerializeObject(searchResult)};
        return jsonResult;
      }
      catch (Exception ex) {
        var result = new JsonResult(2, "Fehler beim Ausführen des Kommandos: " + jsonCommand.CommandName, AppFunctions.GetExceptionText(ex));
        return result;
      }
    }

    /// <summary>
    /// Loads a typist by user name, the same lookup LOGIN uses, and returns the whole
    /// TypistModelServer as Json.NET serializes it.
    /// </summary>
    private JsonResult HandleGetUserForUserNameCommand(JsonCommand jsonCommand) {
      try {
        var userNameFilter = JsonConvert.DeserializeObject<string>(jsonCommand.Param);
        WriteLog("\r\nDeserialisierte Kommando-Parameter:");
        WriteLog("TypistName = " + userNameFilter + "\r\n");

        var userModel = new TypistModelServer {User = userNameFilter};
        int rc = userModel.Read();
        if (rc < 0) {
          var result = new JsonResult(2, "Fehler beim Ausführen des Kommandos: " + jsonCommand.CommandName,
                                      userModel.LastErrorMessage + "\r\n" + userModel.LastErrorMessageDetails);
          return result;
        }

        var jsonResult = new JsonResult(0, "OK", null) {Param = JsonConvert.SerializeObject(userModel)};
        return jsonResult;
      }
      catch (Exception ex) {
        var result = new JsonResult(2, "Fehler beim Ausführen des Kommandos: " + jsonCommand.CommandName, AppFunctions.GetExceptionText(ex));
        return result;
      }
    }

    /// <summary>
    /// Creates a typist from the model in Param; the success reply's Param is the literal null.
    /// </summary>
    private JsonResult HandleInsertUserCommand(JsonCommand jsonCommand) {
      try {
        var userModel = JsonConvert.DeserializeObject<TypistModelServer>(jsonCommand.Param);
        WriteLog("\r\nDeserialisierte Kommando-Parameter:");
        WriteLog("TypistModel = " + userModel.ToInfoString() + "\r\n");

        int rc = userModel.Create();
        if (rc < 0) {
          var result = new JsonResult(2, "Fehler beim Ausführen des Kommandos: " + jsonCommand.CommandName,
                                      userModel.LastErrorMessage + "\r\n" + userModel.LastErrorMessageDetails);
          return result;
        }

        var jsonResult = new JsonResult(0, "OK", null) {Param = JsonConvert.SerializeObject(null)};
        return jsonResult;
      }
      catch (Exception ex) {
        var result = new JsonResult(2, "Fehler beim Ausführen des Kommandos: " + jsonCommand.CommandName, AppFunctions.GetExceptionText(ex));
        return result;
      }
    }

    /// <summary>
    /// Updates a typist from the model in Param; only a negative Update code counts as an error.
    /// </summary>
    private JsonResult HandleUpdateUserCommand(JsonCommand jsonCommand) {
      try {
        var userModel = JsonConvert.DeserializeObject<TypistModelServer>(jsonCommand.Param);
        WriteLog("\r\nDeserialisierte Kommando-Parameter:");
        WriteLog("TypistModel = " + userModel.ToInfoString() + "\r\n");

        int rc = userModel.Update();
        if (rc < 0) {
          var result = new JsonResult(2, "Fehler beim Ausführen des Kommandos: " + jsonCommand.CommandName,
                                      userModel.LastErrorMessage + "\r\n" + userModel.LastErrorMessageDetails);
          return result;
        }

        var jsonResult = new JsonResult(0, "OK", null) {Param = JsonConvert.SerializeObject(null)};
        return jsonResult;
      }
      catch (Exception ex) {
        var result = new JsonResult(2, "Fehler beim Ausführen des Kommandos: " + jsonCommand.CommandName, AppFunctions.GetExceptionText(ex));
        return result;
      }
    }

    /// <summary>
    /// Removes a user depending on IsInUse: a user still in use is locked instead of deleted,
    /// otherwise the row is deleted. Both outcomes give the same status 0 reply, so the client
    /// cannot tell which happened.
    /// </summary>
    private JsonResult HandleDeleteUserCommand(JsonCommand jsonCommand) {
      try {
        var userIdFilter = JsonConvert.DeserializeObject<string>(jsonCommand.Param);
        WriteLog("\r\nDeserialisierte Kommando-Parameter:");
        WriteLog("TypistId = " + userIdFilter + "\r\n");

        var userModel = new TypistModelServer {Id = userIdFilter};

        int rc = 0;            
        // IsInUse is checked first, so Delete is never attempted on a user for whom it returns
        // true.
        if (userModel.IsInUse()) {
          rc = userModel.Lock();
        }
        else {
          rc = userModel.Delete();
        }
        if (rc < 0) {
          var result = new JsonResult(2, "Fehler beim Ausführen des Kommandos: " + jsonCommand.CommandName,
                                      userModel.LastErrorMessage + "\r\n" + userModel.LastErrorMessageDetails);
          return result;
        }

        var jsonResult = new JsonResult(0, "OK", null) {Param = JsonConvert.SerializeObject(null)};
        return jsonResult;
      }
      catch (Exception ex) {
        var result = new JsonResult(2, "Fehler beim Ausführen des Kommandos: " + jsonCommand.CommandName, AppFunctions.GetExceptionText(ex));
        return result;
      }
    }

    /// <summary>
    /// Loads the record by the string id in Param and returns the whole MandantModelServer.
    /// </summary>
    private JsonResult HandleGetMandantCommand(JsonCommand jsonCommand) {
      try {
        var mandantIdFilter = JsonConvert.DeserializeObject<string>(jsonCommand.Param);
        WriteLog("\r\nDeserialisierte Kommando-Parameter:");
        WriteLog("MandantId = " + mandantIdFilter + "\r\n");

        var mandantModel = new MandantModelServer {Id = mandantIdFilter};
        int rc = mandantModel.Read();
        if (rc < 0) {
          var result = new JsonResult(2, "Fehler beim Ausführen des Kommandos: " + jsonCommand.CommandName,
                                      mandantModel.LastErrorMessage + "\r\n" + mandantModel.LastErrorMessageDetails);
          return result;
        }

        var jsonResult = new JsonResult(0, "OK", null) {Param = JsonConvert.SerializeObject(mandantModel)};
        return jsonResult;
      }
      catch (Exception ex) {
        var result = new JsonResult(2, "Fehler beim Ausführen des Kommandos: " + jsonCommand.CommandName, AppFunctions.GetExceptionText(ex));
        return result;
      }
    }

    /// <summary>
    /// Creates the record from the model in Param; the success reply's Param is the literal null.
    /// </summary>
    private JsonResult HandleInsertMandantCommand(JsonCommand jsonCommand) {
      try {
        var mandantModel = JsonConvert.DeserializeObject<MandantModelServer>(jsonCommand.Param);
        WriteLog("\r\nDeserialisierte Kommando-Parameter:");
        WriteLog("MandantModel = " + mandantModel.ToInfoString() + "\r\n");

        int rc = mandantModel.Create();
        if (rc < 0) {
          var result = new JsonResult(2, "Fehler beim Ausführen des Kommandos: " + jsonCommand.CommandName,
                                      mandantModel.LastErrorMessage + "\r\n" + mandantModel.LastErrorMessageDetails);
          return result;
        }

        var jsonResult = new JsonResult(0, "OK", null) {Param = JsonConvert.SerializeObject(null)};
        return jsonResult;
      }
      catch (Exception ex) {
        var result = new JsonResult(2, "Fehler beim Ausführen des Kommandos: " + jsonCommand.CommandName, AppFunctions.GetExceptionText(ex));
        return result;
      }
    }

    /// <summary>
    /// Updates the record from the model in Param; only a negative Update code counts as an error.
    /// </summary>
    private JsonResult HandleUpdateMandantCommand(JsonCommand jsonCommand) {
      try {
        var mandantModel = JsonConvert.DeserializeObject<MandantModelServer>(jsonCommand.Param);
        WriteLog("\r\nDeserialisierte Kommando-Parameter:");
        WriteLog("MandantModel = " + mandantModel.ToInfoString() + "\r\n");

        int rc = mandantModel.Update();
        if (rc < 0) {
          var result = new JsonResult(2, "Fehler beim Ausführen des Kommandos: " + jsonCommand.CommandName,
                                      mandantModel.LastErrorMessage + "\r\n" + mandantModel.LastErrorMessageDetails);
          return result;
        }

        var jsonResult = new JsonResult(0, "OK", null) {Param = JsonConvert.SerializeObject(null)};
        return jsonResult;
      }
      catch (Exception ex) {
        var result = new JsonResult(2, "Fehler beim Ausführen des Kommandos: " + jsonCommand.CommandName, AppFunctions.GetExceptionText(ex));
        return result;
      }
    }


    /// <summary>
    /// Paged surgeon search through GetOperateure. The row model keeps the German property names
    /// Titel, Vorname and Nachname, unlike the other contract models.
    /// </summary>
    private JsonResult HandleSearchSurgeonsCommand(JsonCommand jsonCommand) {
      try {
        var searchParam = JsonConvert.DeserializeObject<SearchModel>(jsonCommand.Param);
        WriteLog("\r\nDeserialisierte Kommando-Parameter:");
        WriteLog("SearchModel = " + searchParam.ToInfoString() + "\r\n");

        var searchResult = new SearchResultModel<SearchSurgeonRowModel> {FilteredRowsCount = 0};
        var db = new EprdEditDBHandler();
        db.OpenDB();
        try {
          var dbSearchModel = new SuchModel {
            SuchFeld1 = searchParam.SearchField1,
            SuchFeld2 = searchParam.SearchField2,
            SuchFeld3 = searchParam.SearchField3,
            SuchWert1 = searchParam.SearchValue1,
            SuchWert2 = searchParam.SearchValue2,
            SuchWert3 = searchParam.SearchValue3,
            ZeilenProSeite = searchParam.MaxRowsPerPage,
            AnzeigeSeite = searchParam.SelectPage
          };
          var dbResult = db.GetOperateure(dbSearchModel);

          searchResult.FilteredRowsCount = dbResult.AnzahlGefilterteZeilen;
          foreach (var dbRow in dbResult.Zeilen) {
            var surgeonRow = new SearchSurgeonRowModel {
              Id = dbRow.Id,
              Titel = dbRow.Titel,
              Vorname = dbRow.Vorname,
              Nachname = dbRow.Nachname
            };
            searchResult.Rows.Add(surgeonRow);
          }
        }
        finally {
          db.CloseDB(true);
        }

        var jsonResult = new JsonResult(0, "OK", null) {Param = JsonConvert.SerializeObject(searchResult)};
        return jsonResult;
      }
      catch (Exception ex) {
        var result = new JsonResult(2, "Fehler beim Ausführen des Kommandos: " + jsonCommand.CommandName, AppFunctions.GetExceptionText(ex));
        return result;
      }
    }

    /// <summary>
    /// Creates a surgeon from the model in Param; the reply carries no data beyond status 0.
    /// </summary>
    private JsonResult HandleInsertSurgeonCommand(JsonCommand jsonCommand) {
      try {
        var surgeonModel = JsonConvert.DeserializeObject<SurgeonModelServer>(jsonCommand.Param);
        WriteLog("\r\nDeserialisierte Kommando-Parameter:");
        WriteLog("SurgeonModel = " + surgeonModel.ToInfoString() + "\r\n");

        int rc = surgeonModel.Create();
        if (rc < 0) {
          var result = new JsonResult(2, "Fehler beim Ausführen des Kommandos: " + jsonCommand.CommandName,
                                      surgeonModel.LastErrorMessage + "\r\n" + surgeonModel.LastErrorMessageDetails);
          return result;
        }

        var jsonResult = new JsonResult(0, "OK", null) {Param = JsonConvert.SerializeObject(null)};
        return jsonResult;
      }
      catch (Exception ex) {
        var result = new JsonResult(2, "Fehler beim Ausführen des Kommandos: " + jsonCommand.CommandName, AppFunctions.GetExceptionText(ex));
        return result;
      }
    }

    /// <summary>
    /// Updates a surgeon from the model in Param; a negative code returns the model's error text.
    /// </summary>
    private JsonResult HandleUpdateSurgeonCommand(JsonCommand jsonCommand) {
      try {
        var surgeonModel = JsonConvert.DeserializeObject<SurgeonModelServer>(jsonCommand.Param);
        WriteLog("\r\nDeserialisierte Kommando-Parameter:");
        WriteLog("SurgeonModel = " + surgeonModel.ToInfoString() + "\r\n");

        int rc = surgeonModel.Update();
        if (rc < 0) {
          var result = new JsonResult(2, "Fehler beim Ausführen des Kommandos: " + jsonCommand.CommandName,
                                      surgeonModel.LastErrorMessage + "\r\n" + surgeonModel.LastErrorMessageDetails);
          return result;
        }

        var jsonResult = new JsonResult(0, "OK", null) {Param = JsonConvert.SerializeObject(null)};
        return jsonResult;
      }
      catch (Exception ex) {
        var result = new JsonResult(2, "Fehler beim Ausführen des Kommandos: " + jsonCommand.CommandName, AppFunctions.GetExceptionText(ex));
        return result;
      }
    }

    /// <summary>
    /// Deletes a surgeon by the string id in Param. Unlike DELETE_USER, there is no in-use check
    /// before Delete.
    /// </summary>
    private JsonResult HandleDeleteSurgeonCommand(JsonCommand jsonCommand) {
      try {
        var surgeonIdFilter = JsonConvert.DeserializeObject<string>(jsonCommand.Param);
        WriteLog("\r\nDeserialisierte Kommando-Parameter:");
        WriteLog("SurgeonId = " + surgeonIdFilter + "\r\n");

        var surgeonModel = new SurgeonModelServer {Id = surgeonIdFilter};
        int rc = surgeonModel.Delete();
        if (rc < 0) {
          var result = new JsonResult(2, "Fehler beim Ausführen des Kommandos: " + jsonCommand.CommandName,
                                      surgeonModel.LastErrorMessage + "\r\n" + surgeonModel.LastErrorMessageDetails);
          return result;
        }

        var jsonResult = new JsonResult(0, "OK", null) {Param = JsonConvert.SerializeObject(null)};
        return jsonResult;
      }
      catch (Exception ex) {
        var result = new JsonResult(2, "Fehler beim Ausführen des Kommandos: " + jsonCommand.CommandName, AppFunctions.GetExceptionText(ex));
        return result;
      }
    }

    /// <summary>
    /// Loads a surgeon by id and returns the whole SurgeonModelServer as filled by Read.
    /// </summary>
    private JsonResult HandleGetSurgeonForIdCommand(JsonCommand jsonCommand) {
      try {
        var surgeonIdFilter = JsonConvert.DeserializeObject<string>(jsonCommand.Param);
        WriteLog("\r\nDeserialisierte Kommando-Parameter:");
        WriteLog("SurgeonId = " + surgeonIdFilter + "\r\n");

        var surgeonModel = new SurgeonModelServer {Id = surgeonIdFilter};
        int rc = surgeonModel.Read();
        if (rc < 0) {
          var result = new JsonResult(2, "Fehler beim Ausführen des Kommandos: " + jsonCommand.CommandName,
                                      surgeonModel.LastErrorMessage + "\r\n" + surgeonModel.LastErrorMessageDetails);
          return result;
        }

        var jsonResult = new JsonResult(0, "OK", null) {Param = JsonConvert.SerializeObject(surgeonModel)};
        return jsonResult;
      }
      catch (Exception ex) {
        var result = new JsonResult(2, "Fehler beim Ausführen des Kommandos: " + jsonCommand.CommandName, AppFunctions.GetExceptionText(ex));
        return result;
      }
    }


    /// <summary>
    /// Paged revocation search with a status list from ExecuteCommand, passed unchanged to
    /// GetWiderrufe. Rows carry insurance, birthday, sex and assent fields but no patient name.
    /// </summary>
    private JsonResult HandleSearchRevocationsCommand(JsonCommand jsonCommand, String statusFilter) {
      try {
        var searchRevocationsParam = JsonConvert.DeserializeObject<SearchModel>(jsonCommand.Param);
        WriteLog("\r\nDeserialisierte Kommando-Parameter:");
        WriteLog("SearchModel = " + searchRevocationsParam.ToInfoString() + "\r\n");

        var searchResult = new SearchResultModel<SearchRevocationRowModel> {FilteredRowsCount = 0};
        var db = new EprdEditDBHandler();
        db.OpenDB();
        try {
          var dbSearchModel = new SuchModel {
            SuchFeld1 = searchRevocationsParam.SearchField1,
            SuchFeld2 = searchRevocationsParam.SearchField2,
            SuchFeld3 = searchRevocationsParam.SearchField3,
            SuchWert1 = searchRevocationsParam.SearchValue1,
            SuchWert2 = searchRevocationsParam.SearchValue2,
            SuchWert3 = searchRevocationsParam.SearchValue3,
            ZeilenProSeite = searchRevocationsParam.MaxRowsPerPage,
            AnzeigeSeite = searchRevocationsParam.SelectPage
          };
          var dbResult = db.GetWiderrufe(dbSearchModel, statusFilter);

          // The total count comes from the database result, as in the case search.
          searchResult.FilteredRowsCount = dbResult.AnzahlGefilterteZeilen;
          foreach (var dbRow in dbResult.Zeilen) {
            var revocationRow = new SearchRevocationRowModel {
              Id = dbRow.Id,
              StateKey = dbRow.Status,
              CreationTS = dbRow.ErstelltAm,
              Typist = dbRow.Erfasser,
              InsuranceInstitutionNr = dbRow.KKPat,
              InsuranceNr = dbRow.VNrPat,
              BirthdayPat = dbRow.GebDatumPat,
              SexKey = dbRow.Geschlecht_Code,
              AssentReg = dbRow.EWReg,
              AssentSave = dbRow.EWSpei,
              AssentWarn = dbRow.EWFrueh,
              AssentStat = dbRow.EWKhAw
            };

            searchResult.Rows.Add(revocationRow);
          }
        }
        finally {
          db.CloseDB(true);
        }

        var jsonResult = new JsonResult(0, "OK", null) {Param = JsonConvert.SerializeObject(searchResult)};
        return jsonResult;
      }
      catch (Exception ex) {
        var result = new JsonResult(2, "Fehler beim Ausführen des Kommandos: " + jsonCommand.CommandName, AppFunctions.GetExceptionText(ex));
        return result;
      }
    }

    /// <summary>
    /// Creates a revocation from the model in Param; the success reply's Param is the literal null.
    /// </summary>
    private JsonResult HandleInsertRevocationCommand(JsonCommand jsonCommand) {
      try {
        var model = JsonConvert.DeserializeObject<EprdRevocModelServer>(jsonCommand.Param);
        WriteLog("\r\nDeserialisierte Kommando-Parameter:");
        WriteLog("RevocationModel = " + model.ToInfoString() + "\r\n");

        int rc = model.Create();
        if (rc < 0) {
          var result = new JsonResult(2, "Fehler beim Ausführen des Kommandos: " + jsonCommand.CommandName,
                                      model.LastErrorMessage + "\r\n" + model.LastErrorMessageDetails);
          return result;
        }

        var jsonResult = new JsonResult(0, "OK", null) {Param = JsonConvert.SerializeObject(null)};
        return jsonResult;
      }
      catch (Exception ex) {
        var result = new JsonResult(2, "Fehler beim Ausführen des Kommandos: " + jsonCommand.CommandName, AppFunctions.GetExceptionText(ex));
        return result;
      }
    }

    /// <summary>
    /// Updates a revocation from the model in Param; only a negative Update code counts as an
    /// error.
    /// </summary>
    private JsonResult HandleUpdateRevocationCommand(JsonCommand jsonCommand) {
      try {
        var model = JsonConvert.DeserializeObject<EprdRevocModelServer>(jsonCommand.Param);
        WriteLog("\r\nDeserialisierte Kommando-Parameter:");
        WriteLog("RevocationModel = " + model.ToInfoString() + "\r\n");

        int rc = model.Update();
        if (rc < 0) {
          var result = new JsonResult(2, "Fehler beim Ausführen des Kommandos: " + jsonCommand.CommandName,
                                      model.LastErrorMessage + "\r\n" + model.LastErrorMessageDetails);
          return result;
        }

        var jsonResult = new JsonResult(0, "OK", null) {Param = JsonConvert.SerializeObject(null)};
        return jsonResult;
      }
      catch (Exception ex) {
        var result = new JsonResult(2, "Fehler beim Ausführen des Kommandos: " + jsonCommand.CommandName, AppFunctions.GetExceptionText(ex));
        return result;
      }
    }

    /// <summary>
    /// Deletes a revocation by the string id in Param.
    /// </summary>
    private JsonResult HandleDeleteRevocationCommand(JsonCommand jsonCommand) {
      try {
        var modelIdFilter = JsonConvert.DeserializeObject<string>(jsonCommand.Param);
        WriteLog("\r\nDeserialisierte Kommando-Parameter:");
        WriteLog("RevocationId = " + modelIdFilter + "\r\n");

        var model = new EprdRevocModelServer {Id = modelIdFilter};
        int rc = model.Delete();
        if (rc < 0) {
          var result = new JsonResult(2, "Fehler beim Ausführen des Kommandos: " + jsonCommand.CommandName,
                                      model.LastErrorMessage + "\r\n" + model.LastErrorMessageDetails);
          return result;
        }

        var jsonResult = new JsonResult(0, "OK", null) {Param = JsonConvert.SerializeObject(null)};
        return jsonResult;
      }
      catch (Exception ex) {
        var result = new JsonResult(2, "Fehler beim Ausführen des Kommandos: " + jsonCommand.CommandName, AppFunctions.GetExceptionText(ex));
        return result;
      }
    }

    /// <summary>
    /// Loads a revocation by id and returns the whole EprdRevocModelServer.
    /// </summary>
    private JsonResult HandleGetRevocationForIdCommand(JsonCommand jsonCommand) {
      try {
        var revocationIdFilter = JsonConvert.DeserializeObject<string>(jsonCommand.Param);
        WriteLog("\r\nDeserialisierte Kommando-Parameter:");
        WriteLog("WiderrufId = " + revocationIdFilter + "\r\n");

        var model = new EprdRevocModelServer {Id = revocationIdFilter};
        int rc = model.Read();
        if (rc < 0) {
          var result = new JsonResult(2, "Fehler beim Ausführen des Kommandos: " + jsonCommand.CommandName,
                                      model.LastErrorMessage + "\r\n" + model.LastErrorMessageDetails);
          return result;
        }

        var jsonResult = new JsonResult(0, "OK", null) {Param = JsonConvert.SerializeObject(model)};
        return jsonResult;
      }
      catch (Exception ex) {
        var result = new JsonResult(2, "Fehler beim Ausführen des Kommandos: " + jsonCommand.CommandName, AppFunctions.GetExceptionText(ex));
        return result;
      }
    }

    /// <summary>
    /// Loads the revocation by id and then sends it. A SendToReg result of -2 keeps the error text
    /// but lowers the status to 1, so the client receives a warning; any other negative code stays
    /// at status 2. Example: rc == -3 gives status 2, rc == -2 gives status 1.
    /// </summary>
    private JsonResult HandleSendRevocationCommand(JsonCommand jsonCommand) {
      try {
        var revocationIdFilter = JsonConvert.DeserializeObject<string>(jsonCommand.Param);
        WriteLog("\r\nDeserialisierte Kommando-Parameter:");
        WriteLog("RevocationId = " + revocationIdFilter + "\r\n");

        var model = new EprdRevocModelServer {Id = revocationIdFilter};

        // Only the id is set from Param, so Read fills the model before SendToReg runs.
        int rc = model.Read();
        if (rc < 0) {
          var result = new JsonResult(2, "Fehler beim Ausführen des Kommandos: " + jsonCommand.CommandName,
                                      model.LastErrorMessage + "\r\n" + model.LastErrorMessageDetails);
          return result;
        }

        rc = model.SendToReg();
        if (rc < 0) {
          var result = new JsonResult(2, "Fehler beim Ausführen des Kommandos: " + jsonCommand.CommandName,
                                      model.LastErrorMessage + "\r\n" + model.LastErrorMessageDetails);
          if (rc == -2) {
            result.Status = 1;
          }
          return result;
        }

        var jsonResult = new JsonResult(0, "OK", null) {Param = JsonConvert.SerializeObject(null)};
        return jsonResult;
      }
      catch (Exception ex) {
        var result = new JsonResult(2, "Fehler beim Ausführen des Kommandos: " + jsonCommand.CommandName, AppFunctions.GetExceptionText(ex));
        return result;
      }
    }


    /// <summary>
    /// Paged disclosure search with a status list passed to GetSelbstAuskuenfte. Rows carry the
    /// patient name and RequestNr, taken from AuftragsNr.
    /// </summary>
    private JsonResult HandleSearchDisclosuresCommand(JsonCommand jsonCommand, String statusFilter) {
      try {
        var searchParam = JsonConvert.DeserializeObject<SearchModel>(jsonCommand.Param);
        WriteLog("\r\nDeserialisierte Kommando-Parameter:");
        WriteLog("SearchModel = " + searchParam.ToInfoString() + "\r\n");

        var searchResult = new SearchResultModel<SearchDisclosureRowModel> {FilteredRowsCount = 0};
        var db = new EprdEditDBHandler();
        db.OpenDB();
        try {
          var dbSearchModel = new SuchModel {
            SuchFeld1 = searchParam.SearchField1,
            SuchFeld2 = searchParam.SearchField2,
            SuchFeld3 = searchParam.SearchField3,
            SuchWert1 = searchParam.SearchValue1,
            SuchWert2 = searchParam.SearchValue2,
            SuchWert3 = searchParam.SearchValue3,
            ZeilenProSeite = searchParam.MaxRowsPerPage,
            AnzeigeSeite = searchParam.SelectPage
          };
          var dbResult = db.GetSelbstAuskuenfte(dbSearchModel, statusFilter);

          // The total count is taken from the database result, as in the other searches.
          searchResult.FilteredRowsCount = dbResult.AnzahlGefilterteZeilen;
          foreach (var dbRow in dbResult.Zeilen) {
            var disclosureRow = new SearchDisclosureRowModel {
              Id = dbRow.Id,
              StateKey = dbRow.Status,
              CreationTS = dbRow.ErstelltAm,
              Typist = dbRow.Erfasser,
              NamePat = dbRow.NamePat,
              InsuranceNr = dbRow.VNrPat,
              BirthdayPat = dbRow.GebDatumPat,
              SexKey = dbRow.Geschlecht_Code,
              RequestNr = dbRow.AuftragsNr
            };

            searchResult.Rows.Add(disclosureRow);
          }
        }
        finally {
          db.CloseDB(true);
        }

        var jsonResult = new JsonResult(0, "OK", null) {Param = JsonConvert.SerializeObject(searchResult)};
        return jsonResult;
      }
      catch (Exception ex) {
        var result = new JsonResult(2, "Fehler beim Ausführen des Kommandos: " + jsonCommand.CommandName, AppFunctions.GetExceptionText(ex));
        return result;
      }
    }

    /// <summary>
    /// Creates a disclosure from Param. Unlike the other insert commands, Param in the reply holds
    /// model.Id as read after Create, rather than null.
    /// </summary>
    private JsonResult HandleInsertDisclosureCommand(JsonCommand jsonCommand) {
      try {
        var model = JsonConvert.DeserializeObject<EprdDisModelServer>(jsonCommand.Param);
        WriteLog("\r\nDeserialisierte Kommando-Parameter:");
        WriteLog("DisclosureModel = " + model.ToInfoString() + "\r\n");

        int rc = model.Create();
        if (rc < 0) {
          var result = new JsonResult(2, "Fehler beim Ausführen des Kommandos: " + jsonCommand.CommandName,
                                      model.LastErrorMessage + "\r\n" + model.LastErrorMessageDetails);
          return result;
        }

        var jsonResult = new JsonResult(0, "OK", null) {Param = JsonConvert.SerializeObject(model.Id)};
        return jsonResult;
      }
      catch (Exception ex) {
        var result = new JsonResult(2, "Fehler beim Ausführen des Kommandos: " + jsonCommand.CommandName, AppFunctions.GetExceptionText(ex));
        return result;
      }
    }

    /// <summary>
    /// Updates a disclosure from the model in Param; the reply's Param is the literal null.
    /// </summary>
    private JsonResult HandleUpdateDisclosureCommand(JsonCommand jsonCommand) {
      try {
        var model = JsonConvert.DeserializeObject<EprdDisModelServer>(jsonCommand.Param);
        WriteLog("\r\nDeserialisierte Kommando-Parameter:");
        WriteLog("DisclosureModel = " + model.ToInfoString() + "\r\n");

        int rc = model.Update();
        if (rc < 0) {
          var result = new JsonResult(2, "Fehler beim Ausführen des Kommandos: " + jsonCommand.CommandName,
                                      model.LastErrorMessage + "\r\n" + model.LastErrorMessageDetails);
          return result;
        }

        var jsonResult = new JsonResult(0, "OK", null) {Param = JsonConvert.SerializeObject(null)};
        return jsonResult;
      }
      catch (Exception ex) {
        var result = new JsonResult(2, "Fehler beim Ausführen des Kommandos: " + jsonCommand.CommandName, AppFunctions.GetExceptionText(ex));
        return result;
      }
    }

    /// <summary>
    /// Disclosure ids are parsed from Param as Int32, whereas cases, revocations and the other
    /// records use string ids.
    /// </summary>
    private JsonResult HandleDeleteDisclosureCommand(JsonCommand jsonCommand) {
      try {
        int modelIdFilter = JsonConvert.DeserializeObject<Int32>(jsonCommand.Param);
        WriteLog("\r\nDeserialisierte Kommando-Parameter:");
        WriteLog(String.Format("DisclosureId = {0}\r\n", modelIdFilter));

        var model = new EprdDisModelServer {Id = modelIdFilter};
        int rc = model.Delete();
        if (rc < 0) {
          var result = new JsonResult(2, "Fehler beim Ausführen des Kommandos: " + jsonCommand.CommandName,
                                      model.LastErrorMessage + "\r\n" + model.LastErrorMessageDetails);
          return result;
        }

        var jsonResult = new JsonResult(0, "OK", null) { Param = JsonConvert.SerializeObject(null)};
        return jsonResult;
      }
      catch (Exception ex) {
        var result = new JsonResult(2, "Fehler beim Ausführen des Kommandos: " + jsonCommand.CommandName, AppFunctions.GetExceptionText(ex));
        return result;
      }
    }

    /// <summary>
    /// Loads a disclosure by its integer id and returns the whole EprdDisModelServer as filled by
    /// Read.
    /// </summary>
    private JsonResult HandleGetDisclosureForIdCommand(JsonCommand jsonCommand) {
      try {
        int modelIdFilter = JsonConvert.DeserializeObject<Int32>(jsonCommand.Param);
        WriteLog("\r\nDeserialisierte Kommando-Parameter:");
        WriteLog(String.Format("SelbstauskunftId = {0}\r\n", modelIdFilter));

        var model = new EprdDisModelServer {Id = modelIdFilter};
        int rc = model.Read();
        if (rc < 0) {
          var result = new JsonResult(2, "Fehler beim Ausführen des Kommandos: " + jsonCommand.CommandName,
                                      model.LastErrorMessage + "\r\n" + model.LastErrorMessageDetails);
          return result;
        }

        var jsonResult = new JsonResult(0, "OK", null) {Param = JsonConvert.SerializeObject(model)};
        return jsonResult;
      }
      catch (Exception ex) {
        var result = new JsonResult(2, "Fehler beim Ausführen des Kommandos: " + jsonCommand.CommandName, AppFunctions.GetExceptionText(ex));
        return result;
      }
    }

    /// <summary>
    /// Same load-then-send sequence as SEND_REVOCATION, but every negative SendToReg result, -2
    /// included, gives status 2.
    /// </summary>
    private JsonResult HandleSendDisclosureCommand(JsonCommand jsonCommand) {
      try {
        int disclosureIdFilter = JsonConvert.DeserializeObject<Int32>(jsonCommand.Param);
        WriteLog("\r\nDeserialisierte Kommando-Parameter:");
        WriteLog(String.Format("DisclosureId = {0}\r\n", disclosureIdFilter));

        var model = new EprdDisModelServer {Id = disclosureIdFilter};
        int rc = model.Read();
        if (rc < 0) {
          var result = new JsonResult(2, "Fehler beim Ausführen des Kommandos: " + jsonCommand.CommandName,
                                      model.LastErrorMessage + "\r\n" + model.LastErrorMessageDetails);
          return result;
        }

        // Runs only after Read succeeded, so the model holds the stored disclosure and not just
        // its id.
        rc = model.SendToReg();
        if (rc < 0) {
          var result = new JsonResult(2, "Fehler beim Ausführen des Kommandos: " + jsonCommand.CommandName,
                                      model.LastErrorMessage + "\r\n" + model.LastErrorMessageDetails);
          return result;
        }

        var jsonResult = new JsonResult(0, "OK", null) {Param = JsonConvert.SerializeObject(null)};
        return jsonResult;
      }
      catch (Exception ex) {
        var result = new JsonResult(2, "Fehler beim Ausführen des Kommandos: " + jsonCommand.CommandName, AppFunctions.GetExceptionText(ex));
        return result;
      }
    }

    #endregion

  }
}
