/*
 * Backs the dialog in which one EPRD case is created or edited: patient and insurance data, four
 * consent answers, a free-text comment and a list of at most ten surgery editors, one of which is
 * the active surgery shown in the editor. Each bound property raises a change notification, and
 * the Assent* integers hold -1 for unanswered, 1 for given and 0 for refused, shown as pairs of
 * radio-button properties. OnValidateProperty checks single fields and OnValidateObject checks the
 * case as a whole, including every surgery and a database lookup of the KIS case number.
 * CmdOkExecute reads base.IsValid and base.Error, asks about incomplete data, runs the
 * plausibility check, maps everything into an EprdCaseModelClient and then calls Create when
 * InsertMode is true or Update otherwise, closing the window on success. Dates are held as strings
 * and parsed with fixed formats only while validating or mapping.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using SolveVex.Properties;
using SolveVex.Helper;
using SolveVex.Models;
using SolveVex.Models.Bralador.EprdCases;
using SolveVex.ViewModels.Bralador.BraladorCases;
using SolveVex.ViewModels.Shared;
using SolveVex.Views;
using SolveVex.Views.Eprd;
using SolveVex.Views.Shared;
using EprdEditServiceContracts.CommandModels;
using EPRDCommon.WPF;
using xprocs;

namespace SolveVex.ViewModels.Bralador.EprdCases
{
   public class EprdCaseEditorVM : ViewModelBase
   {
      #region Attributes
      bool _isReadOnly;
      string _message;
      string _id;
      int _state;
      /// <summary>
      /// Set when the view model is constructed, in the same dd.MM.yyyy HH:mm:ss format that
      /// MapCaseViewModelToCaseModel parses, so a new case already has a parseable creation time.
      /// </summary>
      string _creationDate = DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss");
      /// <summary>
      /// Has no initial value, but MapCaseViewModelToCaseModel parses it with DateTime.ParseExact,
      /// which throws on null. It must therefore hold a dd.MM.yyyy HH:mm:ss string before
      /// CmdOkExecute maps the case; otherwise the outer catch there reports a save error.
      /// </summary>
      string _changeDate;
      string _releaseDate;
      string _transferDate;
      string _creatorDisplayName;
      string _creatorId;
      string _setId;
      int _version;
      string _entryDate; 
      string _kisCaseNr;
      string _insuranceInstitutionNr;
      /// <summary>
      /// Cache for InsuranceInstitutionNrHint; null until the hint is first read.
      /// </summary>
      string _insuranceInstitutionNrHint;
      string _insuranceNr;
      string _birthday;
      string _height;
      string _weight;
      /// <summary>
      /// Starts as an empty string rather than null, so CmdEditCommentExecute hands the comment
      /// dialog an empty document.
      /// </summary>
      string _info = "";
      string _title;
      string _name;
      string _firstName;
      string _street;
      string _zip;
      string _town;
      /// <summary>
      /// Starts at 1 and is copied into the model, but CmdOkExecute sets the model's ActiveFlag to
      /// 1 on every save anyway.
      /// </summary>
      int _activeFlag = 1;
      int _valid;
      int _transfered;
      /// <summary>
      /// Built lazily by InsuranceInstitutionNrSel and never replaced afterwards.
      /// </summary>
      Dictionary<string, string> _insuranceInstitutionNrSel;
      /// <summary>
      /// Starts as an empty collection, so the IsReadOnly setter, CmdAddSurgeryExecute and the
      /// validators can iterate it before anything is assigned. It is null only briefly inside
      /// CmdDelSurgeryExecute.
      /// </summary>
      ObservableCollection<BraladorSurgeryEditorVM> _surgeries = new ObservableCollection<BraladorSurgeryEditorVM>();
      BraladorSurgeryEditorVM _actSurgery;
      /// <summary>
      /// Collapsed until ActSurgery receives a surgery.
      /// </summary>
      Visibility _opEditorVisibility = Visibility.Collapsed;
      #endregion

      #region Properties
       /// <summary>
      /// Zugrifff auf das Hauptmodel.
      /// </summary>
      public MainVM MainVMInstance { get; } = MainVM.Instance;


      public bool IsReadOnly
      {
         get
         {
            return this._isReadOnly;
         }
         // There is no equality guard here: every assignment walks all surgeries and raises a
         // notification. Only the IsReadOnly name is raised; the derived IsNotReadOnly and
         // IsReadOnlyForEdit raise nothing of their own.
         set
         {

            this._isReadOnly = value;
            // Reaches only the surgeries in the list at this moment. Surgeries added later through
            // CmdAddSurgeryExecute do not get the flag from here.
            foreach (BraladorSurgeryEditorVM surgery in Surgeries)
            {
               surgery.IsReadOnly = this._isReadOnly;
            }
            RaisePropertyChanged("IsReadOnly");
         }
      }
      /// <summary>
      /// Nachricht
      /// </summary>
      public string Message
      {
         get
         {
            return this._message;
         }
         set
         {
            // Like the other setters in this class, an unchanged value returns before notifying.
            // This is why CmdOkExecute can clear Message to "" without raising an event when it is
            // already empty.
            if (this._message == value)
            {
               return;
            }
            this._message = value;
            RaisePropertyChanged("Message");
         }
      }
      /// <summary>
      /// Sind die Eigenschaftan nicht schreibgeschützt ?
      /// </summary>
      public bool IsNotReadOnly
      {
         get
         {
            // Computed on every read from IsReadOnly, with no field of its own.
            return !this.IsReadOnly;
         }
      }
      /// <summary>
      /// Soll in eine neu angelegtem Fall erfaßt werden
      /// </summary>
      public bool InsertMode { get; set; } = true;


      /// <summary>
      /// Die Id des Falles
      /// </summary>
      public string Id
      {
         get
         {
            return this._id;
         }
         set
         {
            if (this._id == value)
            {
               return;
            }
            this._id = value;
            RaisePropertyChanged("Id");
         }
      }
      /// <summary>
      /// Der Bearbeitungsstatus des Falles
      /// </summary>
      public int State
      {
         get
         {
            return this._state;
         }
         set
         {
            if (this._state == value)
            {
               return;
            }
            this._state = value;
            RaisePropertyChanged("State");
         }
      }
      /// <summary>
      /// Das Erstellungsdatum des Falles
      /// </summary>
      public string CreationDate
      {
         get
         {
            return this._creationDate;
         }
         set
         {
            if (this._creationDate == value)
            {
               return;
            }
            this._creationDate = value;
            RaisePropertyChanged("CreationDate");
         }
      }
      /// <summary>
      /// Das letzte Änderungsdatum des Falles
      /// </summary>
      public string ChangeDate
      {
         get
         {
            return this._changeDate;
         }
         set
         {
            if (this._changeDate == value)
            {
               return;
            }
            this._changeDate = value;
            RaisePropertyChanged("ChangeDate");
         }
      }
      /// <summary>
      /// Das Freigabedatum
      /// </summary>
      public string ReleaseDate
      {
         get
         {
            return this._releaseDate;
         }
         set
         {
            if (this._releaseDate == value)
            {
               return;
            }
            this._releaseDate = value;
            RaisePropertyChanged("ReleaseDate");
         }
      }
      /// <summary>
      /// Das Übermittlungsdatum
      /// </summary>
      public string TransferDate
      {
         get
         {
            return this._transferDate;
         }
         set
         {
            if (this._transferDate == value)
            {
               return;
            }
            this._transferDate = value;
            RaisePropertyChanged("TransferDate");
         }
      }
      /// <summary>
      /// Der voller Nutzername des Erstellers
      /// </summary>
      public string CreatorDisplayName
      {
         get
         {
            return this._creatorDisplayName;
         }
         set
         {
            if (this._creatorDisplayName == value)
            {
               return;
            }
            this._creatorDisplayName = value;
            RaisePropertyChanged("CreatorDisplayName");
         }
      }
      /// <summary>
      /// Die Id des Erstellers
      /// </summary>
      public string CreatorId
      {
         get
         {
            return this._creatorId;
         }
         set
         {
            if (this._creatorId == value)
            {
               return;
            }
            this._creatorId = value;
            RaisePropertyChanged("CreatorId");
         }
      }
      /// <summary>
      /// Die Id der Fallgruppe
      /// </summary>
      public string SetId
      {
         get
         {
            return this._setId;
         }
         set
         {
            if (this._setId == value)
            {
               return;
            }
            this._setId = value;
            RaisePropertyChanged("SetId");
         }
      }
      /// <summary>
      /// Die Version des Falles
      /// </summary>
      public int Version
      {
         get
         {
            return this._version;
         }
         set
         {
            if (this._version == value)
            {
               return;
            }
            this._version = value;
            RaisePropertyChanged("Version");
         }
      }
      /// <summary>
      /// Das Aufnahmedatum
      /// </summary>
      [System.ComponentModel.DataAnnotations.Required(ErrorMessageResourceType = typeof(SolveVex.Properties.Resources), ErrorMessageResourceName = "ErrMsg_Required")]
      public string EntryDate
      {
         // Held as dd.MM.yyyy text. Besides the Required attribute, whose message comes from the
         // ErrMsg_Required resource, OnValidateProperty checks the format and a range around
         // today. CmdTodayExecute fills in the current date.
         get
         {
            return this._entryDate;
         }
         set
         {
            if (this._entryDate == value)
            {
               return;
            }
            this._entryDate = value;
            RaisePropertyChanged("EntryDate");
         }
      }
      /// <summary>
      ///  Die KIS-Falllnummer
      /// </summary>
      [System.ComponentModel.DataAnnotations.Required(ErrorMessageResourceType = typeof(SolveVex.Properties.Resources), ErrorMessageResourceName = "ErrMsg_Required")]
      public string KISCaseNr
      {
         // OnValidateObject looks this number up in the database, so the same KIS case number
         // cannot be saved twice under different cases.
         get
         {
            return this._kisCaseNr;
         }
         set
         {
            if (this._kisCaseNr == value)
            {
               return;
            }
            this._kisCaseNr = value;
            RaisePropertyChanged("KISCaseNr");
         }
      }
      /// <summary>
      /// Die IK des Versicherungsträgers
      /// </summary>
      [System.ComponentModel.DataAnnotations.Required(ErrorMessageResourceType = typeof(SolveVex.Properties.Resources), ErrorMessageResourceName = "ErrMsg_Required")]
      public string InsuranceInstitutionNr
      {
         // OnValidateProperty accepts either a valid IK or one of the keys of
         // InsuranceInstitutionNrSel. Choosing one of those keys can also fill InsuranceNr
         // automatically.
         get
         {
            return this._insuranceInstitutionNr;
         }
         set
         {
            if (this._insuranceInstitutionNr == value)
            {
               return;
            }
            this._insuranceInstitutionNr = value;
            RaisePropertyChanged("InsuranceInstitutionNr");
         }
      }
      /// <summary>
      /// Hilfetext zum IK
      /// </summary>
      public string InsuranceInstitutionNrHint
      {
         get
         {
            // The hint is built only once. It consists of two fixed lines followed by one line per
            // value of InsuranceInstitutionNrSel, in the dictionary's order, and later reads
            // return the cached string.
            if (this._insuranceInstitutionNrHint == null)
            {
               StringBuilder sb = new StringBuilder();
               sb.AppendLine("Gültiges 9-stelliges IK oder");
               sb.AppendLine("Eratz-IK:");
               foreach (KeyValuePair<string, string> pair in InsuranceInstitutionNrSel)
               {
                  sb.AppendLine(pair.Value);
               }
               this._insuranceInstitutionNrHint = sb.ToString();
            }
            return this._insuranceInstitutionNrHint;
         }
      }
      /// <summary>
      /// Die Versicherungsnummer
      /// </summary>
      [System.ComponentModel.DataAnnotations.Required(ErrorMessageResourceType = typeof(SolveVex.Properties.Resources), ErrorMessageResourceName = "ErrMsg_Required")]
      public string InsuranceNr
      {
         // May be written by OnValidateProperty itself when a substitute IK is chosen and this
         // field is still empty.
         get
         {
            return this._insuranceNr;
         }
         set
         {
            if (this._insuranceNr == value)
            {
               return;
            }
            this._insuranceNr = value;
            RaisePropertyChanged("InsuranceNr");
         }
      }
      /// <summary>
      /// Das Geburtsdatum
      /// </summary>
      [System.ComponentModel.DataAnnotations.Required(ErrorMessageResourceType = typeof(SolveVex.Properties.Resources), ErrorMessageResourceName = "ErrMsg_Required")]
      public string Birthday
      {
         // Parsed as dd.MM.yyyy by OnValidateObject for the age check and by
         // MapCaseViewModelToCaseModel.
         get
         {
            return this._birthday;
         }
         set
         {
            if (this._birthday == value)
            {
               return;
            }
            this._birthday = value;
            RaisePropertyChanged("Birthday");
         }
      }
      /// <summary>
      /// Das Geschlecht
      /// </summary>
      public string Sex { get; set; }
      /// <summary>
      /// Optionen Geschlecht männlich
      /// </summary>
      public bool SexM
      {
         get
         {
            // Sex "1" selects this option and "2" selects SexW. While Sex is still null both
            // options are false, and OnValidateObject rejects the case.
            return (this.Sex == "1");
         }
         set
         {
            // Assigning false changes nothing; only true writes Sex. Both names are raised so that
            // the partner radio button rereads its state, because Sex itself raises no
            // notification.
            if (value)
            {
               this.Sex = "1";
            }
            RaisePropertyChanged("SexM");
            RaisePropertyChanged("SexW");
         }
      }
      /// <summary>
      /// Optionen Geschlecht weiblich
      /// </summary>
      public bool SexW
      {
         get
         {
            return (this.Sex == "2");
         }
         set
         {
            if (value)
            {
               this.Sex = "2";
            }
            RaisePropertyChanged("SexW");
            RaisePropertyChanged("SexM");
         }
      }
      /// <summary>
      /// Die Größe 
      /// </summary>
      [System.ComponentModel.DataAnnotations.Required(ErrorMessageResourceType = typeof(SolveVex.Properties.Resources), ErrorMessageResourceName = "ErrMsg_Required")]
      public string Height
      {
         get
         {
            // Text that OnValidateProperty limits to an integer from 1 to 250 when it is not
            // empty. MapCaseViewModelToCaseModel converts it with Convert.ToInt32.
            return this._height;
         }
         set
         {
            if (this._height == value)
            {
               return;
            }
            this._height = value;
            RaisePropertyChanged("Height");
         }
      }
      /// <summary>
      /// Das Gewicht 
      /// </summary>
      [System.ComponentModel.DataAnnotations.Required(ErrorMessageResourceType = typeof(SolveVex.Properties.Resources), ErrorMessageResourceName = "ErrMsg_Required")]
      public string Weight
      {
         get
         {
            return this._weight;
         }
         set
         {
            if (this._weight == value)
            {
               return;
            }
            this._weight = value;
            RaisePropertyChanged("Weight");
         }
      }
      /// <summary>
      /// Erlaubnis zur Dokumentation im Endokprothesenregister
      /// </summary>
      public int AssentReg { get; set; } = -1;
      /// <summary>
      /// Erlaubnis zur Dokumentation im Endokprothesenregister gesetzt ?
      /// </summary>
      public bool AssentRegY
      {
         get
         {
            // AssentReg starts at -1, meaning unanswered, so both radio properties read false
            // until the user picks one. Only AssentReg == 1 lets CmdOkExecute offer the release
            // for transfer.
            return (this.AssentReg == 1);
         }
         set
         {
            // Like the other consent setters, false leaves the integer as it is. These properties
            // can move a consent between 0 and 1 but never back to -1.
            if (value)
            {
               this.AssentReg = 1;
            }
            RaisePropertyChanged("AssentRegY");
            RaisePropertyChanged("AssentRegN");
         }
      }
      /// <summary>
      /// Erlaubnis zur Dokumentation im Endokprothesenregister verweigert ?
      /// </summary>
      public bool AssentRegN
      {
         get
         {
            return (this.AssentReg == 0);
         }
         set
         {
            if (value)
            {
               this.AssentReg = 0;
            }
            RaisePropertyChanged("AssentRegN");
            RaisePropertyChanged("AssentRegY");
         }
      }
      /// <summary>
      /// Erlaubnis zur Übermittlung an Landeserfassungsstelle für Auffälligkeiten
      /// </summary>
      public int AssentWarn { get; set; } = -1;
      /// <summary>
      /// Erlaubnis zur Übermittlung an Landeserfassungsstelle für Auffälligkeiten gesetzt ?
      /// </summary>
      public bool AssentWarnY
      {
         get
         {
            // Same three-state pattern as AssentRegY, backed by AssentWarn. It counts toward
            // CmdOkExecute's check that all four consents are answered.
            return (this.AssentWarn == 1);
         }
         set
         {
            if (value)
            {
               this.AssentWarn = 1;
            }
            RaisePropertyChanged("AssentWarnY");
            RaisePropertyChanged("AssentWarnN");
         }
      }
      /// <summary>
      /// Erlaubnis zur Übermittlung an Landeserfassungsstelle für Auffälligkeiten verweigert ?
      /// </summary>
      public bool AssentWarnN
      {
         get
         {
            return (this.AssentWarn == 0);
         }
         set
         {
            if (value)
            {
               this.AssentWarn = 0;
            }
            RaisePropertyChanged("AssentWarnN");
            RaisePropertyChanged("AssentWarnY");
         }
      }
      /// <summary>
      /// Erlaubnis an Datensicherheitstreuhänder zur Verschlüsselung
      /// </summary>
      public int AssentSave { get; set; } = -1;
      /// <summary>
      /// Erlaubnis an Datensicherheitstreuhänder zur Verschlüsselung gesetzt ?
      /// </summary>
      public bool AssentSaveY
      {
         get
         {
            // Same three-state pattern, backed by AssentSave. A value of -1 here makes the case
            // incomplete when it is saved.
            return (this.AssentSave == 1);
         }
         set
         {
            if (value)
            {
               this.AssentSave = 1;
            }
            RaisePropertyChanged("AssentSaveY");
            RaisePropertyChanged("AssentSaveN");
         }
      }
      /// <summary>
      /// Erlaubnis an Datensicherheitstreuhänder zur Verschlüsselung verweigert ?
      /// </summary>
      public bool AssentSaveN
      {
         get
         {
            return (this.AssentSave == 0);
         }
         set
         {
            if (value)
            {
               this.AssentSave = 0;
            }
            RaisePropertyChanged("AssentSaveN");
            RaisePropertyChanged("AssentSaveY");
         }
      }
      /// <summary>
      /// Erlaubnis für statistische Auswertungen
      /// </summary>
      public int AssentStat { get; set; } = -1;
      /// <summary>
      /// Erlaubnis für statistische Auswertungen gesetzt ?
      /// </summary>
      public bool AssentStatY
      {
         get
         {
            // Same three-state pattern, backed by AssentStat.
            return (this.AssentStat == 1);
         }
         set
         {
            if (value)
            {
               this.AssentStat = 1;
            }
            RaisePropertyChanged("AssentStatY");
            RaisePropertyChanged("AssentStatN");
         }
      }
      /// <summary>
      /// Erlaubnis für statistische Auswertungen verweigert ?
      /// </summary>
      public bool AssentStatN
      {
         get
         {
            return (this.AssentStat == 0);
         }
         set
         {
            if (value)
            {
               this.AssentStat = 0;
            }
            RaisePropertyChanged("AssentStatN");
            RaisePropertyChanged("AssentStatY");
         }
      }
      /// <summary>
      /// Eine Bemerkung zum Fall
      /// </summary>
      public string Info
      {
         get
         {
            // Changed mainly through CmdEditCommentExecute, which writes the dialog text back only
            // when the dialog is confirmed.
            return this._info;
         }
         set
         {
            if (this._info == value)
            {
               return;
            }
            this._info = value;
            RaisePropertyChanged("Info");
         }
      }
      /// <summary>
      /// Vorgestellter Titel des Versicherten
      /// </summary>
      public string Title
      {
         get
         {
            return this._title;
         }
         set
         {
            if (this._title == value)
            {
               return;
            }
            this._title = value;
            RaisePropertyChanged("Title");
         }
      }
      /// <summary>
      /// Nachname des Versicherten
      /// </summary>
      public string Name
      {
         get
         {
            return this._name;
         }
         set
         {
            if (this._name == value)
            {
               return;
            }
            this._name = value;
            RaisePropertyChanged("Name");
         }
      }
      /// <summary>
      /// Vorname des Versicherten
      /// </summary>
      public string FirstName
      {
         get
         {
            return this._firstName;
         }
         set
         {
            if (this._firstName == value)
            {
               return;
            }
            this._firstName = value;
            RaisePropertyChanged("FirstName");
         }
      }
      /// <summary>
      /// Strasse des Versicherten
      /// </summary>
      public string Street
      {
         get
         {
            return this._street;
         }
         set
         {
            if (this._street == value)
            {
               return;
            }
            this._street = value;
            RaisePropertyChanged("Street");
         }
      }
      /// <summary>
      /// PLZ des Versicherten
      /// </summary>
      public string Zip
      {
         get
         {
            return this._zip;
         }
         set
         {
            if (this._zip == value)
            {
               return;
            }
            this._zip = value;
            RaisePropertyChanged("Zip");
         }
      }
      /// <summary>
      /// Ort des Versicherten
      /// </summary>
      public string Town
      {
         get
         {
            return this._town;
         }
         set
         {
            if (this._town == value)
            {
               return;
            }
            this._town = value;
            RaisePropertyChanged("Town");
         }
      }
      /// <summary>
      /// Aktive Version des Falles
      /// </summary>
      public int ActiveFlag
      {
         get
         {
            return this._activeFlag;
         }
         set
         {
            if (this._activeFlag == value)
            {
               return;
            }
            this._activeFlag = value;
            RaisePropertyChanged("ActiveFlag");
         }
      }
      /// <summary>
      /// Gültigkeit des Falles
      /// </summary>
      public int Valid
      {
         get
         {
            // MapCaseViewModelToCaseModel copies this value, but CmdOkExecute then replaces the
            // model's Valid with 1 or 0 from its own completeness checks.
            return this._valid;
         }
         set
         {
            if (this._valid == value)
            {
               return;
            }
            this._valid = value;
            RaisePropertyChanged("Valid");
         }
      }
      /// <summary>
      /// Zustellungsstatus des Falles
      /// </summary>
      public int Transfered
      {
         get
         {
            // A value of 1 makes IsReadOnlyForEdit true. On every save CmdOkExecute writes 0 into
            // the model.
            return this._transfered;
         }
         set
         {
            if (this._transfered == value)
            {
               return;
            }
            this._transfered = value;
            RaisePropertyChanged("Transfered");
         }
      }
      /// <summary>
      /// Inhalt des IK-Wechselfeldes
      /// </summary>
      public Dictionary<string, string> InsuranceInstitutionNrSel
      {
         get
         {
            // Created on first read. Each key is a substitute IK that OnValidateProperty accepts
            // in place of a real IK, and each value is the display line used in the selection
            // field and in InsuranceInstitutionNrHint.
            if (this._insuranceInstitutionNrSel == null)
            {
               this._insuranceInstitutionNrSel = new Dictionary<string, string>() {
                  {"666666666", "666666666 = Berufsunfallgenossenschaft"},
                  {"777777777", "777777777 = sonstige"},
                  {"888888888", "888888888 = ausländischer Patient"},
                  {"999999999", "999999999 = Privatpatient"}
                  };
            }
            return this._insuranceInstitutionNrSel;
         }
      }
      /// <summary>
      /// Operationen des Falles
      /// </summary>
      public ObservableCollection<BraladorSurgeryEditorVM> Surgeries
      {
         get
         {
            // Set to null for a moment by CmdDelSurgeryExecute and then reassigned, so bindings on
            // this property see the list replaced.
            return this._surgeries;
         }
         set
         {
            if (this._surgeries == value)
            {
               return;
            }
            this._surgeries = value;
            RaisePropertyChanged("Surgeries");
         }
      }
      /// <summary>
      /// Aktuelle Operation
      /// </summary>
      public BraladorSurgeryEditorVM ActSurgery
      {
         get
         {
            return this._actSurgery;
         }
         set
         {
            if (this._actSurgery == value)
            {
               return;
            }
            this._actSurgery = value;
            // Visibility follows the selection: a surgery shows the editor and null hides it.
            // Visibility is updated before ActSurgery itself is raised.
            OpEditorVisibility = (this._actSurgery != null) ? Visibility.Visible : Visibility.Collapsed;
            RaisePropertyChanged("ActSurgery");
         }
      }
      /// <summary>
      /// Sichtbarkeit des Operationseditors
      /// </summary>
      public Visibility OpEditorVisibility
      {
         get
         {
            return this._opEditorVisibility;
         }
         set
         {
            if (this._opEditorVisibility == value)
            {
               return;
            }
            this._opEditorVisibility = value;
            RaisePropertyChanged("OpEditorVisibility");
         }
      }
      /// <summary>
      /// Schreibschutz für die Bearbeitung 
      /// </summary>
      public bool IsReadOnlyForEdit
      {
         get
         {
            // True when the case has been transferred (Transfered == 1) or when the whole editor
            // is read-only. Transfered == 0 with IsReadOnly false is the only editable
            // combination.
            return (this.Transfered == 1 || this.IsReadOnly);
         }
      }
      /// <summary>
      /// Sichtbarkeit der Operationsdaten im Editor
      /// </summary>
      public Visibility SurgeonEditorVisibility
      {
         get
         {
            // The role is checked again on every read, and no notification is raised for it.
            // Hidden keeps the layout space of the surgeon fields, whereas Collapsed would remove
            // it.
            if (MainVM.Instance.IsUserInRole("Aufnehmender"))
            {
               return Visibility.Hidden;
            }
            else
            {
               return Visibility.Visible;
            }
         }
      }

      #endregion

      #region Befehle
      /// <summary>
      /// Konstruktor
      /// </summary>
      public EprdCaseEditorVM()
      {
         // Each command is created once and given only an execute delegate, so the commands are
         // always enabled. Any guarding happens inside the Execute methods.
         this.CmdToday = new RelayCommand(CmdTodayExecute);
         this.CmdSelectAllEWYes = new RelayCommand(CmdSelectAllEWYesExecute);
         this.CmdSelectAllEWNo = new RelayCommand(CmdSelectAllEWNoExecute);
         this.CmdEditComment = new RelayCommand(CmdEditCommentExecute);
         this.CmdAddSurgery = new RelayCommand(CmdAddSurgeryExecute);
         this.CmdDelSurgery = new RelayCommand(CmdDelSurgeryExecute);
         this.CmdOk = new RelayCommand(CmdOkExecute);
         this.CmdCancel = new RelayCommand(CmdCancelExecute);
      }
      /// <summary>
      /// Belegt die Operation mit der Bearbeitung.
      /// </summary>
      /// <param name="op"></param>
      public void ActiveOpChanged(BraladorSurgeryEditorVM op)
      {
         // Attached to each new surgery's OnActivate in CmdAddSurgeryExecute. When a surgery
         // reports activation, this routes it through the ActSurgery setter, which also shows the
         // editor.
         ActSurgery = op;
      }
      /// <summary>
      /// Setzt das Aufnahmedatum auf das aktuelle Datum
      /// </summary>
      public ICommand CmdToday { get; }
      /// <summary>
      /// Setzt das Aufnahmedatum auf das aktuelle Datum
      /// </summary>
      /// <param name="source"></param>
      public void CmdTodayExecute(object source)
      {
         // Writes the date only, without the time of day, in the dd.MM.yyyy form that
         // OnValidateProperty and the mapping expect. This raises EntryDate and so triggers
         // validation of the new value.
         EntryDate = DateTime.Now.ToString("dd.MM.yyyy");
      }
      /// <summary>
      /// Setzt daße alle Einwilligungen gegeben wurden
      /// </summary>
      public ICommand CmdSelectAllEWYes { get; }
      /// <summary>
      /// Marks all four consents as given.
      /// </summary>
      public void CmdSelectAllEWYesExecute(object source)
      {
         // erneutes setzen "false" ist sinnvoll, wenn nur initial gesetzte
         // AssentRegY etc. angeklickt wurden und somit ein foce
         // auf das Feld vorgenommen wurde, aber der entsprechende
         // Radiobutton nicht markiert war
         AssentRegN = false;
         AssentSaveN = false;
         AssentWarnN = false;
         AssentStatN = false;

         // Each Y setter writes 1 into its field. For example, AssentReg goes from -1 to 1,
         // because the N = false calls above changed no value and only raised notifications.
         AssentRegY = true;
         AssentSaveY = true;
         AssentWarnY = true;
         AssentStatY = true;
      }
      /// <summary>
      /// Setzt daße alle Einwilligungen verweigert wurden.
      /// </summary>
      public ICommand CmdSelectAllEWNo { get; }
      /// <summary>
      /// Marks all four consents as refused. It mirrors CmdSelectAllEWYesExecute: the Y = false
      /// calls below only notify, and the N = true calls write 0.
      /// </summary>
      public void CmdSelectAllEWNoExecute(object source)
      {
         // erneutes setzen "false" ist sinnvoll, wenn nur initial gesetzte
         // AssentRegY etc. angeklickt wurden und somit ein foce
         // auf das Feld vorgenommen wurde, aber der entsprechende
         // Radiobutton nicht markiert war
         AssentRegY = false;
         AssentSaveY = false;
         AssentWarnY = false;
         AssentStatY = false;

         AssentRegN = true;
         AssentSaveN = true;
         AssentWarnN = true;
         AssentStatN = true;
      }
      /// <summary>
      /// Fügt eine neue Operation an
      /// </summary>
      public ICommand CmdAddSurgery { get; }
      public void CmdAddSurgeryExecute(object source)
      {
         // Once ten surgeries exist, the command does nothing and shows no message.
         if (Surgeries.Count < 10)
         {
            // früheres aktives Element manuell deaktivieren wegen bekanntem Problem.
            // Siehe: https://social.msdn.microsoft.com/Forums/vstudio/en-US/951b0653-87dc-46dd-a34a-47cfba6e4c3a/tabitem-selectedvalue-not-updating-in-mvvm?forum=wpf
            if (ActSurgery != null && ActSurgery.Active)
            {
               ActSurgery.Active = false;
            }
            // The number is the count before adding plus one: with two surgeries present, the new
            // one gets the header "OP 3" and Number 3. Its Id is a new GUID string, which
            // MapCaseViewModelToCaseModel later uses as the SurgeryModel Id and as the articles'
            // FkSurgery.
            BraladorSurgeryEditorVM newSurgery = new BraladorSurgeryEditorVM()
            {
               Id = Guid.NewGuid().ToString(),
               Header = String.Format("OP {0}", Surgeries.Count + 1),
               Number = Surgeries.Count + 1,
               EndoCertInterventionCode = MainModel.Instance.EndoCertEingriffDefault

            };
            // The subscription lets a later activation of this surgery, for example through its
            // tab, update ActSurgery through ActiveOpChanged.
            newSurgery.OnActivate += ActiveOpChanged;
            Surgeries.Add(newSurgery);
            // ActSurgery is set before Active is set to true, so the editor is already visible and
            // bound to the new surgery when it is activated.
            ActSurgery = newSurgery;
            newSurgery.Active = true;
         }
      }
      /// <summary>
      /// Entfernt die Aktuelle Operation
      /// </summary>
      public ICommand CmdDelSurgery { get; }
      public void CmdDelSurgeryExecute(object source)
      {

         // Does nothing when no surgery is active. The surgery that is removed is always the
         // active one.
         if (ActSurgery != null && Surgeries.Count > 0)
         {

            // A local reference is kept because the property is set to null in the next step. The
            // removal and the renumbering then work on this reference.
            ObservableCollection<BraladorSurgeryEditorVM> surgeries = Surgeries;
            BraladorSurgeryEditorVM removedSurgery = ActSurgery;
            // wegen der Bindung einzeln löschen
            Surgeries = null;
            // The removal happens while Surgeries is null, so the bound controls are detached from
            // the list while it changes.
            surgeries.Remove(removedSurgery);

            // Ops. neu nummerieren
            if (surgeries.Count > 0)
            {
               // The remaining surgeries are renumbered from 1 without gaps. For example, deleting
               // OP 2 out of three turns the former OP 3 into "OP 2" with Number 2.
               for (int i = 0; i < surgeries.Count; i++)
               {
                  surgeries[i].Header = String.Format("OP {0}", i + 1);
                  surgeries[i].Number = i + 1;
               }
            }

            // Because _surgeries is null at this point, the setter's equality check does not stop
            // the assignment and PropertyChanged is raised, which rebinds the renumbered list.
            Surgeries = surgeries;

            // erste Op. als Aktive zuweisen
            if (Surgeries.Count > 0)
            {
               // After a delete the first remaining surgery becomes active, whichever one was
               // removed. With no surgery left, none is active and the editor is hidden.
               ActSurgery = Surgeries[0];
               // The surgery is marked active after ActSurgery is set, matching the order used in
               // CmdAddSurgeryExecute.
               ActSurgery.Active = true;
            }
            else
            {
               // The ActSurgery setter collapses OpEditorVisibility when it receives null.
               ActSurgery = null;
            }
         }
      }
      /// <summary>
      /// Öffnet die Kommentarbearbeitung.
      /// </summary>
      public ICommand CmdEditComment { get; }
      /// <summary>
      /// Opens a modal dialog for the case comment.
      /// </summary>
      public void CmdEditCommentExecute(object source)
      {
         LocalizationHelper loc = new LocalizationHelper();
         // The dialog works on its own copy of the text in DialogTxtVM, so Info does not change
         // while the user is typing.
         var dvm = new DialogTxtVM() {
            Document = Info,
            Header = loc.InfoEditCaseComment
            };
         DialogTxt dia = new DialogTxt() {
            Owner = Application.Current.MainWindow,
            Title = loc.CaptionEditCaseComment,
            DataContext = dvm
            };
         bool? result = dia.ShowDialog();
         // ShowDialog returns a bool?, and only an explicit true copies the text back. Cancelling
         // or closing the dialog leaves Info unchanged.
         if (result == true)
         {
            this.Info = dvm.Document;
         }

      }

      public ICommand CmdOk { get; }
      /// <summary>
      /// Saves the case. The source must be the editor window. The method validates the input, asks
      /// about incomplete data, maps the case into a model, optionally releases it for transfer,
      /// and then creates or updates the case. It closes the window only after a successful write;
      /// every early return leaves the window open for further editing.
      /// </summary>
      public void CmdOkExecute(object source)
      {
         try
         {
            // This is a direct cast: a source that is not a Window throws InvalidCastException,
            // which the outer catch reports through HandleError.
            Window w = (Window)source;

            // schließen.
            if (this.IsReadOnly)
            {
               // A read-only case is closed without being validated or saved.
               w.Close();
               return;
            }

            // Clears any previous message so that an old error does not stay visible while the new
            // checks run.
            Message = "";
            // lokale Überprüfung
            bool isValid = base.IsValid();
            // bei Fehlern beenden
            if (!isValid)
            {
               // The object-level error from base.Error is preferred. Only if it is empty is the
               // generic ErrMsg_InputHasErrors text shown.
               if (!String.IsNullOrEmpty(base.Error))
               {
                  Message = base.Error;
                  return;
               }
               else if (String.IsNullOrEmpty(Message))
               {
                  Message = SolveVex.Properties.Resources.ErrMsg_InputHasErrors;
                  return;
               }
            }

            // write decides whether anything is stored at all. valid records whether the case is
            // complete; it is stored as Valid 1 or 0 and controls whether the plausibility check
            // and the release question run.
            bool write = true;
            bool valid = true;

            // fertigstellen wenn Einwilligungen etc. vorhanden.
            if (isValid == true)
            {
               // Only -1 counts as missing. A refused consent (0) counts as answered.
               bool assentsOk = ((this.AssentReg != -1)
               && (this.AssentSave != -1)
               && (this.AssentWarn != -1)
               && (this.AssentStat != -1));

               string msg = "";
               // For example, two unanswered consents and one surgery give the incomplete-data
               // text, followed by the consent warning and the save question, and set valid to
               // false. No surgeries at all gives the incomplete-data text alone.
               if (!assentsOk || Surgeries == null || Surgeries.Count == 0)
               {
                  msg = Resources.ErrMsg_CaseDataIncomplete;
                  valid = false;
               }
               if (!assentsOk)
               {
                  msg = msg + "\r\n" + Resources.Warn_AssentsNotSet;
               }
               if (!string.IsNullOrEmpty(msg))
               {
                  msg = msg + "\r\n" + Resources.Confirm_Save;
                  // Answering No stops the save. The method then ends without closing the window,
                  // so the user can complete the data.
                  if (DialogMessage.Show(Application.Current.MainWindow, msg,
                     Resources.Caption_Attention, MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                  {
                     write = false;
                  }
               }

               // keine Artikel erfasst
               else if (Surgeries != null && Surgeries.Count > 0)
               {
                  // This branch is reached only when no earlier message was built. Each surgery
                  // without articles, apart from the exempt combination, shows its own prompt. A
                  // single No keeps write false even if later prompts are answered Yes.
                  foreach (BraladorSurgeryEditorVM s in Surgeries)
                  {
                     // Knieprothese mit 2ter OP "Nicht gewechselt" weggelassen.
                     if (!s.Articles.Any())
                     {
                        if (!(s.SurgeryType == "4" && s.TwiceTimeChange == "2"))
                        {
                           msg = Resources.ErrMsg_CaseDataIncomplete + "\r\n"
                              + Resources.ErrMsg_ArticlesRequired + "\r\n"
                              + Resources.Confirm_Save;
                           valid = false;
                           if (DialogMessage.Show(Application.Current.MainWindow, msg,
                              Resources.Caption_Attention, MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                           {
                              write = false;
                           }
                        }
                     }
                  }
               }
               if (write)
               {

                  // Mapping parses all the date and number strings. A malformed value throws at
                  // this point, before any dialog or database call, and the outer catch reports
                  // it.
                  var model = MapCaseViewModelToCaseModel(this);
                  if (valid)
                  {
                     // ist der Fall soweit vollständig erfasst das die QS Prüfung durchlaufen werden kann ?
                     // s. Endo2Spez.V2018. oder Endo2Spez.V2020 PDF Seite 171                     
                     var plausiResult = model.DoPlausiCheck();
                     // Only an InputValid result that carries at least one warning asks the user.
                     // Any other result state does not stop the save here.
                     if (plausiResult.ResultState == (int)PlausiCheckResState.InputValid && plausiResult.Warnings.Any())
                     {
                        string wt = "Die Online-Plausiprüfung hat Warnungen zurückgegeben. Wenn Sie trotzdem fortfahren möchten, wählen Sie OK.\r\n\r\n";
                        foreach (var x in plausiResult.Warnings)
                        {
                           // Each warning becomes one line. Its key is written after "OP",
                           // followed by the warning text.
                           wt = wt + "OP " + x.Key + ": " + x.Value + "\r\n";
                        }
                        if (DialogMessage.Show(App.ActiveWindow, wt,
                        Resources.Caption_Attention, MessageBoxButton.OKCancel, MessageBoxImage.Exclamation) == MessageBoxResult.Cancel)
                        {
                           // Cancel returns before the progress display is touched or anything is
                           // written, and the window stays open.
                           return;
                        }
                     }

                     if (AssentReg != 1)
                     {
                        // Without consent to the register (AssentReg other than 1) the user is
                        // told the case cannot be released. The case is still saved, with the
                        // state that was mapped from the view model.
                        DialogMessage.Show(Application.Current.MainWindow,
                              Resources.Info_NoReleaseWithoutAssent,
                              Resources.Caption_Attention);

                     }
                     // kommt die Erlaubnis im Register zu speichern 
                     else if (DialogMessage.Show(Application.Current.MainWindow,Resources.Question_ReleaseForTransfer,
                                       Resources.Caption_Attention, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                     {
                        // The release overrides the State copied from the view model and stamps
                        // ReleaseTS with the current time. Answering No keeps the mapped state.
                        model.State = (int)EpsState.Released;
                        model.ReleaseTS = DateTime.Now;
                     }
                  }

                  // The shared status line and progress bar on MainVM show that saving is in
                  // progress. The finally block below resets them on every path.
                  MainVM.Instance.StateInfo = Resources.Msg_Saving;
                  MainVM.Instance.Progress = 50;
                  try
                  {
                     if (InsertMode)
                     {
                        // Every create stores ActiveFlag 1 and Transfered 0, plus the Valid result
                        // of this run, whatever the view model held.
                        model.ActiveFlag = 1;
                        model.Transfered = 0;
                        model.Valid = (valid ? 1 : 0);
                        // A negative result means the create failed. The dialog stays open and the
                        // finally block still resets the progress bar and the status text.
                        if (model.Create() < 0)
                        {
                           // A failed create is reported directly through HandleError. No
                           // exception is thrown, and the window stays open.
                           MainModel.Instance.HandleError(Resources.ErrMsg_ErrorOccures, model.LastErrorMessage, model.LastErrorMessageDetails);
                           return;
                        }
                        MainVM.Instance.StateInfo = "";
                        MainVM.Instance.Progress = 100;
                        // Reports success to the code that opened this window with ShowDialog.
                        w.DialogResult = true;
                     }
                     else
                     {
                     
                        model.ActiveFlag = 1;
                        model.Transfered = 0;
                        model.Valid = (valid ? 1 : 0);
                        // Update replaces the parsed ChangeDate with the current time. It also
                        // applies the same forced ActiveFlag, Transfered and Valid values as a
                        // create.
                        model.ChangeTS = DateTime.Now;

                        // Unlike Create, a failed Update is turned into an exception. The
                        // exception carries the error details as its inner exception, and the
                        // catch below handles it.
                        if (model.Update() < 0)
                        {
                           throw new Exception(model.LastErrorMessage,
                              new Exception(model.LastErrorMessageDetails));
                        }
                        MainVM.Instance.StateInfo = "";
                        MainVM.Instance.Progress = 100;
                        w.DialogResult = true;

                     }
                  }
                  catch (Exception ex)
                  {
                     // The full exception text goes to the trace, while the user sees only the
                     // generic error dialog. The return keeps the editor window open.
                     Trace.WriteLine(AppFunctions.GetTraceMessage("ERROR", AppFunctions.GetExceptionText(ex)));
                     DialogMessage dia = new DialogMessage(Application.Current.MainWindow,
                                          Resources.ErrMsg_ErrorOccures, Resources.Caption_Attention, MessageBoxButton.OK, MessageBoxImage.Error);
                     dia.ShowDialog();
                     return;
                  }
                  finally
                  {
                     // This runs after a successful save as well, so the progress set to 100 just
                     // before is reset to 0 and the status text is cleared.
                     MainVM.Instance.Progress = 0;
                     MainVM.Instance.StateInfo = "";
                  }
                  // Reached only when the create or update succeeded, because every failure path
                  // above returns.
                  w.Close();
               }

            }
         }
         catch (Exception ex)
         {
            // Catches anything not handled inside, for example the cast of the source or a parse
            // error during mapping, and reports it with a fixed text.
            MainModel.Instance.HandleError("Fehler beim Speichern eines Falls.", ex);
         }
      }

      public ICommand CmdCancel { get; }
      /// <summary>
      /// Asks for confirmation and then closes the editor without saving.
      /// </summary>
      public void CmdCancelExecute(object source)
      {
         // A source that is not a Window makes the command do nothing.
         Window w = source as Window;
         if (w != null)
         {
            LocalizationHelper loc = new LocalizationHelper();
            DialogMessage dm = new DialogMessage(Application.Current.MainWindow,
               loc.QuestionAbortEdit, loc.CaptionAttention, MessageBoxButton.YesNo, MessageBoxImage.Question);
            // Only a Yes answer closes the window. Nothing is written back or reset here, because
            // the data was never stored.
            if (dm.ShowDialog() == true)
            {
               w.Close();
            }
         }
      }

      #endregion

      #region Methoden

      /// <summary>
      /// Builds a fresh client model, with its surgeries and their articles, from the view model's
      /// strings. Creation and change times use dd.MM.yyyy HH:mm:ss; entry date, birthday and
      /// surgery dates use dd.MM.yyyy. All are parsed with the invariant culture, and a null or
      /// mismatched string throws.
      /// </summary>
      private EprdCaseModelClient MapCaseViewModelToCaseModel(EprdCaseEditorVM viewModel)
      {
         EprdCaseModelClient model = new EprdCaseModelClient()
         {
            Id = viewModel.Id,
            FkTypist = CreatorId,
            CreationTS = DateTime.ParseExact(viewModel.CreationDate, "dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture),
            ChangeTS = DateTime.ParseExact(viewModel.ChangeDate, "dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture)
         };
         // Release and transfer times are optional: an empty or null string becomes a null
         // timestamp instead of being parsed.
         model.ReleaseTS = string.IsNullOrEmpty(viewModel.ReleaseDate) ? default(DateTime?) : DateTime.ParseExact(viewModel.ReleaseDate, "dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture);
         model.TransferTS = string.IsNullOrEmpty(viewModel.TransferDate) ? default(DateTime?) : DateTime.ParseExact(viewModel.TransferDate, "dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture);
         model.State = viewModel.State;
         model.SetId = viewModel.SetId;
         model.Version = viewModel.Version;
         // The entry date and the birthday are not optional here. ParseExact throws on null, so
         // the Required attributes and OnValidateProperty must pass before mapping.
         model.EntryDate = DateTime.ParseExact(viewModel.EntryDate, "dd.MM.yyyy", CultureInfo.InvariantCulture);
         model.KISCaseNr = viewModel.KISCaseNr;
         model.InsuranceInstitutionNr = viewModel.InsuranceInstitutionNr;
         model.InsuranceNr = viewModel.InsuranceNr;
         model.Birthday = DateTime.ParseExact(viewModel.Birthday, "dd.MM.yyyy", CultureInfo.InvariantCulture);
         // Copied unchanged: "1" or "2" from the radio properties, or null if neither was chosen.
         model.SexCode = viewModel.Sex;
         // A null or empty height or weight (optional, see OnValidateProperty; a cleared box gives
         // "") maps to null. A non-numeric string throws, so the field must hold digits.
         model.Height = string.IsNullOrEmpty(viewModel.Height) ? default(int?) : Convert.ToInt32(viewModel.Height);
         model.Weight = string.IsNullOrEmpty(viewModel.Weight) ? default(int?) : Convert.ToInt32(viewModel.Weight);
         model.AssentReg = viewModel.AssentReg;
         model.AssentWarn = viewModel.AssentWarn;
         model.AssentSave = viewModel.AssentSave;
         model.AssentStat = viewModel.AssentStat;
         model.Info = viewModel.Info;
         model.Title = viewModel.Title;
         model.Name = viewModel.Name;
         model.FirstName = viewModel.FirstName;
         model.Street = viewModel.Street;
         model.Zip = viewModel.Zip;
         model.Town = viewModel.Town;
         model.Valid = viewModel.Valid;
         model.ActiveFlag = viewModel.ActiveFlag;
         model.Transfered = viewModel.Transfered;

         // Without surgeries the model's Surgeries list stays as it was created, and no surgery
         // rows are added.
         if (viewModel.Surgeries != null && viewModel.Surgeries.Any())
         {
            foreach (var op in viewModel.Surgeries)
            {
               // Each surgery keeps its own Id and is linked to the case through FkCase. Its date
               // must be a dd.MM.yyyy string, and an empty TwiceTimeChange becomes null. Comment
               // is always null.
               var modelSurgery = new SurgeryModel()
               {
                  Id = op.Id,
                  FkCase = viewModel.Id,
                  Number = op.Number,
                  SurgeryDate = DateTime.ParseExact(op.SurgeryDate, "dd.MM.yyyy", CultureInfo.InvariantCulture),
                  JointCode = op.Joint,
                  SideCode = op.Side,
                  SurgeryTypeCode = op.SurgeryType,
                  TwiceTimeChange = string.IsNullOrEmpty(op.TwiceTimeChange) ? default(int?) : Convert.ToInt32(op.TwiceTimeChange),
                  PreOpCode = op.PreOP,
                  ReOpCode = op.ReOPReason,
                  SurgeonTitle = op.SurgeonTitle,
                  SurgeonFirstname = op.SurgeonFirstname,
                  SurgeonName = op.SurgeonName,
                  AsaCode = op.AsaCode,
                  QualImpInterventionCode = op.QualImpInterventionCode,
                  EndoCertInterventionCode = op.EndoCertInterventionCode,
                  Comment = null
               };

               // mit Produkten
               if (op.Articles.Any())
               {
                  foreach (var art in op.Articles)
                  {
                     // Each article is linked to its surgery through FkSurgery. Its fields are
                     // copied without conversion.
                     var modelArt = new SurgeryArticleModel()
                     {
                        Id = art.Id,
                        FkSurgery = modelSurgery.Id,
                        PositionNr = art.PositionNr,
                        ArticleNr = art.ArticleNr,
                        ArticleTypeCode = art.ArticleTypeCode,
                        ProducerCode = art.ProducerCode,
                        Description = art.Description,
                        Lot = art.Lot,
                        Amount = art.Amount,
                        UnitCode = art.UnitCode,
                        SerialNr = art.SerialNr
                     };
                     modelSurgery.Articles.Add(modelArt);
                  }
               }
               // Surgeries are added in list order, so they keep the Number assigned when they
               // were created or renumbered.
               model.Surgeries.Add(modelSurgery);
            }
         }
         return model;
      }
      #endregion


      #region Common
      /// <summary>
      /// Returns the first object-level error text, or "" when everything passes. Side effect: the
      /// surgery that causes an error becomes ActSurgery and is activated, so the editor shows it.
      /// </summary>
      public override string OnValidateObject()
      {
         // Prüfung Alter des Vers. am Aufnahmetag darf nicht unter 1 Jahr liegen.
         if (!string.IsNullOrEmpty(Birthday) && !string.IsNullOrEmpty(EntryDate))
         {
            // Runs only when both dates are filled in. ParseExact still throws on a filled but
            // malformed string, so this relies on the text being in dd.MM.yyyy form.
            var age = xprocs.DateTimeFunctions.CalcTotalYearDiff(
                                    DateTime.ParseExact(Birthday, "dd.MM.yyyy", CultureInfo.InvariantCulture),
                                    DateTime.ParseExact(EntryDate, "dd.MM.yyyy", CultureInfo.InvariantCulture));
            // A result below 1 means the patient was less than a year old on the entry date, and
            // the case is rejected.
            if (age < 1)
            {
               return Properties.Resources.ErrMsg_InvalidAge;
            }
         }
         // Sex stays null until one of the two radio options is chosen, so an untouched choice
         // fails here.
         if(string.IsNullOrEmpty(Sex))
         {
            return Properties.Resources.ErrMsg_SexRequired;
         }
         if (Surgeries != null && Surgeries.Any())
         {
            foreach (var op in Surgeries)
            {
               // Only the first invalid surgery is reported. Its own Error is preferred over the
               // fixed text.
               if (!op.IsValid())
               {
                  this.ActSurgery = op;
                  this.ActSurgery.Active = true;
                  if (!String.IsNullOrEmpty(op.Error))
                  {
                     return op.Error;
                  }
                  // wegen der komplexen Validierung in der Op. hier fixer Text.
                  return Properties.Resources.ErrMsg_SurgeryInputIncomplete;
               }

               // Operationsdatum nicht vor dem Aufnahmedatum
               if (string.IsNullOrEmpty(this["EntryDate"]) && string.IsNullOrEmpty(op["SurgeryDate"]))
               {
                  // This is reached only when both indexer lookups returned null or empty. The two
                  // dates are then parsed in dd.MM.yyyy form and compared.
                  DateTime entryDate = DateTime.ParseExact(EntryDate, "dd.MM.yyyy", CultureInfo.InvariantCulture);
                  DateTime surgeryDate = DateTime.ParseExact(op.SurgeryDate, "dd.MM.yyyy", CultureInfo.InvariantCulture);
                  // A surgery on the entry day passes, and only an earlier day fails. For example,
                  // entry 10.03. with surgery 09.03. is rejected.
                  if (surgeryDate < entryDate)
                  {
                     this.ActSurgery = op;
                     this.ActSurgery.Active = true;
                     return Properties.Resources.ErrMsg_SurgeryDateBeforEntryDate;
                  }
               }
            }
         }
         // prüfe ob der Fall vorhanden ist bevor eine Änderung abgelehnt wird.
         EprdCaseModelClient dbModel = new EprdCaseModelClient();
         // Queries the database on every object validation. A stored case counts only when the
         // read returns 0 or more, the read KIS number is not empty, and its state is not Removed.
         if (dbModel.ReadForKisCaseNr(this.KISCaseNr) >= 0
            && !string.IsNullOrEmpty(dbModel.KISCaseNr)
            && dbModel.State != (int) EpsState.Removed)
         {
            if (InsertMode)
            {
               // When creating a case, any matching stored case rejects the number.
               return "Ein Fall mit dieser KIS-Fallnummer existiert schon";
            }
            else
            {
               // abweichende Id. im gleichen Set. ?
               if (Id != dbModel.Id)
               {
                  // When editing, a match with the same Id is the case itself and passes. A match
                  // with a different Id rejects the number.
                  return "Ein Fall mit dieser KIS-Fallnummer existiert schon";
               }
            }
         }
         return "";
      }

      /// <summary>
      /// Returns an error text for the named property, or null when it passes. Properties without a
      /// case here always pass.
      /// </summary>
      public override string OnValidateProperty(string propertyName)
      {
         if (IsReadOnly)
         {
            // In read-only mode every property passes, with "" instead of null.
            return "";
         }

         switch (propertyName)
         {
            case "EntryDate":
               // The first check passes no bounds, so a string that cannot be read as dd.MM.yyyy
               // is reported as an invalid date before the range checks run.
               if (!StrFunctions.IsValidDateString(EntryDate, "dd.MM.yyyy",
                                                   default(DateTime?),
                                                   default(DateTime?)))
               {
                  return "Ungültiges Datum";
               }
               // prüfe Grenzen.
               var maxDate = DateTime.Now + TimeSpan.FromDays(40);
               // The upper bound is the current time plus 40 days. A later entry date fails with
               // the future-date text.
               if (!StrFunctions.IsValidDateString(EntryDate, "dd.MM.yyyy",
                                                   default(DateTime?),
                                                   maxDate))
               {
                  return "Das Datum liegt mehr als 40 Tage in der Zukunft.";
               }

               var minDate = DateTime.Now - TimeSpan.FromDays(365 * 2);
               // The lower bound is 730 days before now (2 × 365, leap days not counted).
               if (!StrFunctions.IsValidDateString(EntryDate, "dd.MM.yyyy",
                                                   minDate,
                                                   default(DateTime?)))
               {
                  return "Das Datum liegt mehr als 2 Jahre in der Vergangenheit.";
               }
               break;

            case "InsuranceInstitutionNr":
               // Fail für IK UND Ersatz-IK
               if (!StrFunctions.IsValidIK(InsuranceInstitutionNr)
                  && !InsuranceInstitutionNrSel.Any(x => x.Key == InsuranceInstitutionNr))
               {
                  return "Ungültiges IK";
               }
               // VersNr auf gültigen Wert setzen, wenn unter 9 stelligem IK ausgewählt.
               else
               {
                  if (InsuranceInstitutionNrSel.Any(x => x.Key == InsuranceInstitutionNr)
                     && String.IsNullOrEmpty(InsuranceNr))
                  {
                     // When a substitute IK is chosen and no insurance number exists yet, a
                     // timestamp is used. The pattern yyMMddHHmmssfff gives 2+2+2+2+2+2+3 = 15
                     // digits, which meets the nine-character minimum checked below. Assigning it
                     // raises InsuranceNr.
                     InsuranceNr = DateTime.Now.ToString("yyMMddHHmmssfff");
                  }
               }
               break;
            case "InsuranceNr":
               // An empty value passes here and is left to the Required attribute. For example,
               // "12345678" has 8 characters and is rejected, while 9 or more characters pass.
               if (!string.IsNullOrEmpty(InsuranceNr) && InsuranceNr.Length < 9)
               {
                  return "Es sind mindestens 9 Zeichen erforderlich.";
               }
               break;
            case "Height":
               // An empty height passes; MapCaseViewModelToCaseModel maps it to null. Otherwise
               // the value must pass the integer check with the bounds 1 and 250.
               if (!string.IsNullOrEmpty(Height) && !StrFunctions.IsNumericInt(Height, 1, 250))
               {
                  return "Wert liegt außerhalb des Bereichs (1-250).";

               }
               break;
            case "Weight":
               // Same rule as Height, with the bounds 1 and 300.
               if (!string.IsNullOrEmpty(Weight) && !StrFunctions.IsNumericInt(Weight, 1, 300))
               {
                  return "Wert liegt außerhalb des Bereichs (1-300).";

               }
               break;
            case "Birthday":
               // Checked in three steps, like EntryDate: first the format with no bounds, then the
               // fixed lower limit, then the current time as the upper limit.
               if (!StrFunctions.IsValidDateString(Birthday, "dd.MM.yyyy",
                                                   default(DateTime?),
                                                   default(DateTime?)))
               {
                  return "Ungültiges Datum";
               }
               var minBirthDate = new DateTime(1900, 1, 1);
               if (!StrFunctions.IsValidDateString(Birthday, "dd.MM.yyyy",
                                                   minBirthDate,
                                                   default(DateTime?)))
               {
                  return "Das Geburtsdatum darf nicht vor dem 01.01.1900 liegen.";
               }
               // The upper limit is taken at the moment of validation, so any later day fails as a
               // future date.
               var maxBirthDate = DateTime.Now;
               if (!StrFunctions.IsValidDateString(Birthday, "dd.MM.yyyy",
                                                   default(DateTime?),
                                                   maxBirthDate))
               {
                  return "Das Geburtsdatum darf nicht in der Zukunft liegen.";
               }
               break;
         }
         // Null means no error for this property.
         return null;
      }
      #endregion

   }
}
