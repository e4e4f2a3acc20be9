using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using SolveVex.Models;
using SolveVex.Models.Bralador.EprdRevocations;
using SolveVex.Properties;
using SolveVex.Views.Shared;
using EPRDCommon.WPF;
using EprdEditServiceContracts.CommandModels;
using xprocs;

namespace SolveVex.ViewModels.Bralador.BraladorRevocations
{
    /// <summary>
    /// View model of the revocation editor window: validates the input, optionally releases the
    /// revocation for transfer and stores it through EprdRevocModelClient.
    /// </summary>
    public class BraladorRevocationEditorVM : ViewModelBase
    {
        #region "Attribute"

        private string _message;
        private string _id;
        private int _state;
        private string _creatorId;
        private string _creatorDisplayName;
        private string _creationDate;
        private string _changeDate;
        private string _releaseDate;
        private string _transferDate;
        private string _insuranceInstitutionNr;
        private string _insuranceInstitutionNrHint;
        private string _insuranceNr;
        private string _birthday;
        private Dictionary<string, string> _insuranceInstitutionNrSel;

        #endregion

        #region "Konstruktor"

        public BraladorRevocationEditorVM()
        {
            this.CmdOk = new RelayCommand(this.CmdOkExecute);
            this.CmdCancel = new RelayCommand(this.CmdCancelExecute);
        }

        #endregion

        #region "Properties"

        public string Message
        {
            get => this._message;
            set
            {
                this._message = value;
                this.RaisePropertyChanged("Message");
            }
        }

        /// <summary>
        /// True for a new revocation (Create), false for a stored one (Update).
        /// </summary>
        public bool InsertMode { get; set; }

        public string Id
        {
            get => this._id;
            set
            {
                this._id = value;
                this.RaisePropertyChanged("Id");
            }
        }

        public int State
        {
            get => this._state;
            set
            {
                this._state = value;
                this.RaisePropertyChanged("State");
            }
        }

        public string CreatorId
        {
            get => this._creatorId;
            set
            {
                this._creatorId = value;
                this.RaisePropertyChanged("CreatorId");
            }
        }

        public string CreatorDisplayName
        {
            get => this._creatorDisplayName;
            set
            {
                this._creatorDisplayName = value;
                this.RaisePropertyChanged("CreatorDisplayName");
            }
        }

        /// <summary>
        /// The four time stamps are "dd.MM.yyyy HH:mm:ss" strings; all but the creation date may
        /// be empty.
        /// </summary>
        public string CreationDate
        {
            get => this._creationDate;
            set
            {
                this._creationDate = value;
                this.RaisePropertyChanged("CreationDate");
            }
        }

        public string ChangeDate
        {
            get => this._changeDate;
            set
            {
                this._changeDate = value;
                this.RaisePropertyChanged("ChangeDate");
            }
        }

        public string ReleaseDate
        {
            get => this._releaseDate;
            set
            {
                this._releaseDate = value;
                this.RaisePropertyChanged("ReleaseDate");
            }
        }

        public string TransferDate
        {
            get => this._transferDate;
            set
            {
                this._transferDate = value;
                this.RaisePropertyChanged("TransferDate");
            }
        }

        [Required(ErrorMessageResourceType = typeof(Resources), ErrorMessageResourceName = "ErrMsg_Required")]
        public string InsuranceInstitutionNr
        {
            get => this._insuranceInstitutionNr;
            set
            {
                this._insuranceInstitutionNr = value;
                this.RaisePropertyChanged("InsuranceInstitutionNr");
            }
        }

        /// <summary>
        /// The substitute IKs accepted instead of a real IK, as in the case editor.
        /// </summary>
        public Dictionary<string, string> InsuranceInstitutionNrSel
        {
            get
            {
                if (this._insuranceInstitutionNrSel == null)
                {
                    this._insuranceInstitutionNrSel = new Dictionary<string, string>()
                    {
                        {"666666666", "666666666 = Berufsunfallgenossenschaft"},
                        {"777777777", "777777777 = sonstige"},
                        {"888888888", "888888888 = ausländischer Patient"},
                        {"999999999", "999999999 = Privatpatient"}
                    };
                }
                return this._insuranceInstitutionNrSel;
            }
        }

        public string InsuranceInstitutionNrHint
        {
            get
            {
                if (this._insuranceInstitutionNrHint == null)
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendLine("Gültiges 9-stelliges IK oder");
                    sb.AppendLine("Ersatz-IK:");
                    foreach (KeyValuePair<string, string> pair in this.InsuranceInstitutionNrSel)
                    {
                        sb.AppendLine(pair.Value);
                    }
                    this._insuranceInstitutionNrHint = sb.ToString();
                }
                return this._insuranceInstitutionNrHint;
            }
        }

        [Required(ErrorMessageResourceType = typeof(Resources), ErrorMessageResourceName = "ErrMsg_Required")]
        public string InsuranceNr
        {
            get => this._insuranceNr;
            set
            {
                this._insuranceNr = value;
                this.RaisePropertyChanged("InsuranceNr");
            }
        }

        /// <summary>
        /// Birthday as "dd.MM.yyyy".
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Resources), ErrorMessageResourceName = "ErrMsg_Required")]
        public string Birthday
        {
            get => this._birthday;
            set
            {
                this._birthday = value;
                this.RaisePropertyChanged("Birthday");
            }
        }

        /// <summary>
        /// Sex code: "1" male, "2" female.
        /// </summary>
        public string Sex { get; set; }

        public bool SexM
        {
            get => this.Sex == "1";
            set
            {
                if (value)
                {
                    this.Sex = "1";
                }
                this.RaisePropertyChanged("SexM");
                this.RaisePropertyChanged("SexW");
            }
        }

        public bool SexW
        {
            get => this.Sex == "2";
            set
            {
                if (value)
                {
                    this.Sex = "2";
                }
                this.RaisePropertyChanged("SexW");
                this.RaisePropertyChanged("SexM");
            }
        }

        /// <summary>
        /// The four consents: -1 not answered, 1 given, 0 refused; each has a Y/N radio pair as
        /// in the case editor.
        /// </summary>
        public int AssentReg { get; set; } = -1;
        public int AssentWarn { get; set; } = -1;
        public int AssentSave { get; set; } = -1;
        public int AssentStat { get; set; } = -1;

        public bool AssentRegY
        {
            get => this.AssentReg == 1;
            set => this.SetAssent(value, 1, x => this.AssentReg = x, "AssentReg");
        }
        public bool AssentRegN
        {
            get => this.AssentReg == 0;
            set => this.SetAssent(value, 0, x => this.AssentReg = x, "AssentReg");
        }
        public bool AssentWarnY
        {
            get => this.AssentWarn == 1;
            set => this.SetAssent(value, 1, x => this.AssentWarn = x, "AssentWarn");
        }
        public bool AssentWarnN
        {
            get => this.AssentWarn == 0;
            set => this.SetAssent(value, 0, x => this.AssentWarn = x, "AssentWarn");
        }
        public bool AssentSaveY
        {
            get => this.AssentSave == 1;
            set => this.SetAssent(value, 1, x => this.AssentSave = x, "AssentSave");
        }
        public bool AssentSaveN
        {
            get => this.AssentSave == 0;
            set => this.SetAssent(value, 0, x => this.AssentSave = x, "AssentSave");
        }
        public bool AssentStatY
        {
            get => this.AssentStat == 1;
            set => this.SetAssent(value, 1, x => this.AssentStat = x, "AssentStat");
        }
        public bool AssentStatN
        {
            get => this.AssentStat == 0;
            set => this.SetAssent(value, 0, x => this.AssentStat = x, "AssentStat");
        }

        #endregion

        #region "Commands"

        public ICommand CmdOk { get; }
        public void CmdOkExecute(object source)
        {
            try
            {
                // The command parameter is the editor window.
                Window w = (Window)source;

                this.Message = "";
                if (!this.IsValid())
                {
                    // The object rule's text wins; with only field errors the generic text is shown.
                    this.Message = !string.IsNullOrEmpty(this.Error) ? this.Error : Resources.ErrMsg_InputHasErrors;
                    return;
                }

                EprdRevocModelClient model = this.MapToModel();

                // Only an explicit Yes releases the revocation for transfer.
                if (DialogMessage.Show(w, Resources.Question_RevocReleaseForTransfer, Resources.Caption_Attention,
                    MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    model.State = (int)EpsState.Released;
                    model.ReleaseTS = DateTime.Now;
                }

                int rc = this.InsertMode ? model.Create() : model.Update();
                if (rc < 0)
                {
                    // The editor stays open, so the input is not lost.
                    MainModel.Instance.HandleError(this.InsertMode ? Resources.ErrMsg_SaveNewRevocation : Resources.ErrMsg_UpdateRevocation,
                        model.LastErrorMessage, model.LastErrorMessageDetails);
                    return;
                }

                // True tells the overview that the revocation was stored; it closes the window.
                w.DialogResult = true;
            }
            catch (Exception ex)
            {
                MainModel.Instance.HandleError("Fehler beim Speichern eines Widerrufs.", ex);
            }
        }

        public ICommand CmdCancel { get; }
        public void CmdCancelExecute(object source)
        {
            // The window closes without saving only after a Yes.
            if (source is Window w
                && DialogMessage.Show(w, Resources.Question_AbortEdit, Resources.Caption_Attention,
                    MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                w.Close();
            }
        }

        #endregion

        #region "DataErrorInfo"

        /// <summary>
        /// Runs after the field rules pass; the first failing rule is returned.
        /// </summary>
        public override string OnValidateObject()
        {
            if (string.IsNullOrEmpty(this.Sex))
            {
                return Resources.ErrMsg_SexRequired;
            }
            // A revocation states each of the four consents, so none may be left unanswered.
            if (this.AssentReg == -1 || this.AssentWarn == -1 || this.AssentSave == -1 || this.AssentStat == -1)
            {
                return Resources.ErrMsg_AllAssentsMustBySet;
            }
            return "";
        }

        public override string OnValidateProperty(string propertyName)
        {
            switch (propertyName)
            {
                // Either a valid 9-digit IK or one of the substitute IKs, as in the case editor.
                case "InsuranceInstitutionNr":
                    if (!StrFunctions.IsValidIK(this.InsuranceInstitutionNr)
                        && !this.InsuranceInstitutionNrSel.ContainsKey(this.InsuranceInstitutionNr ?? ""))
                    {
                        return "Ungültiges IK";
                    }
                    // With a substitute IK and no insurance number one is generated, as the case
                    // editor does (15 digits, yyMMddHHmmssfff).
                    if (this.InsuranceInstitutionNrSel.ContainsKey(this.InsuranceInstitutionNr ?? "")
                        && string.IsNullOrEmpty(this.InsuranceNr))
                    {
                        this.InsuranceNr = DateTime.Now.ToString("yyMMddHHmmssfff");
                    }
                    break;
                case "InsuranceNr":
                    if (!string.IsNullOrEmpty(this.InsuranceNr) && this.InsuranceNr.Length < 9)
                    {
                        return "Es sind mindestens 9 Zeichen erforderlich.";
                    }
                    break;
                case "Birthday":
                    return CheckBirthday(this.Birthday);
            }
            return null;
        }

        #endregion

        #region "Functions"

        /// <summary>
        /// Birthdays from 01.01.1900 up to today are accepted, as in the case editor.
        /// </summary>
        internal static string CheckBirthday(string birthday)
        {
            if (!StrFunctions.IsValidDateString(birthday, "dd.MM.yyyy", default(DateTime?), default(DateTime?)))
            {
                return Resources.ErrMsg_InvalidDate;
            }
            if (!StrFunctions.IsValidDateString(birthday, "dd.MM.yyyy", new DateTime(1900, 1, 1), default(DateTime?)))
            {
                return "Das Geburtsdatum darf nicht vor dem 01.01.1900 liegen.";
            }
            if (!StrFunctions.IsValidDateString(birthday, "dd.MM.yyyy", default(DateTime?), DateTime.Now))
            {
                return "Das Geburtsdatum darf nicht in der Zukunft liegen.";
            }
            return null;
        }

        /// <summary>
        /// "dd.MM.yyyy HH:mm:ss" to a time stamp; empty gives null.
        /// </summary>
        internal static DateTime? ParseTimeStamp(string value)
        {
            return string.IsNullOrEmpty(value) ? default(DateTime?) : DateTime.ParseExact(value, "dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture);
        }

        private void SetAssent(bool value, int assent, Action<int> setter, string name)
        {
            // Only the ticked radio button sets the value; unticking one changes nothing.
            if (value)
            {
                setter(assent);
            }
            this.RaisePropertyChanged(name + "Y");
            this.RaisePropertyChanged(name + "N");
        }

        private EprdRevocModelClient MapToModel()
        {
            return new EprdRevocModelClient
            {
                Id = this.Id,
                FkTypist = this.CreatorId,
                State = this.State,
                CreationTS = DateTime.ParseExact(this.CreationDate, "dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture),
                ChangeTS = ParseTimeStamp(this.ChangeDate),
                ReleaseTS = ParseTimeStamp(this.ReleaseDate),
                TransferTS = ParseTimeStamp(this.TransferDate),
                InsuranceInstitutionNr = this.InsuranceInstitutionNr,
                InsuranceNr = this.InsuranceNr,
                Birthday = DateTime.ParseExact(this.Birthday, "dd.MM.yyyy", CultureInfo.InvariantCulture),
                SexCode = this.Sex,
                AssentReg = this.AssentReg,
                AssentWarn = this.AssentWarn,
                AssentSave = this.AssentSave,
                AssentStat = this.AssentStat,
            };
        }

        #endregion
    }
}
