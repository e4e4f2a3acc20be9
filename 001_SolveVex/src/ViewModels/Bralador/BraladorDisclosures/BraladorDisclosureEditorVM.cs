using System;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Windows;
using System.Windows.Input;
using SolveVex.Models;
using SolveVex.Models.Bralador.EprdDisclosures;
using SolveVex.Properties;
using SolveVex.ViewModels.Bralador.BraladorRevocations;
using SolveVex.Views.Shared;
using EPRDCommon.WPF;
using EprdEditServiceContracts.CommandModels;

namespace SolveVex.ViewModels.Bralador.BraladorDisclosures
{
    /// <summary>
    /// View model of the self-disclosure editor window: validates the input, optionally releases
    /// the request for transfer and stores it through EprdDisModelClient.
    /// </summary>
    public class BraladorDisclosureEditorVM : ViewModelBase
    {
        #region "Attribute"

        private string _message;
        private int _id;
        private int _state;
        private string _creatorId;
        private string _creatorDisplayName;
        private string _creationDate;
        private string _changeDate;
        private string _releaseDate;
        private string _transferDate;
        private string _namePat;
        private string _insuranceNr;
        private string _birthday;
        private string _requestNr;
        private bool _assentDisclosure;

        #endregion

        #region "Konstruktor"

        public BraladorDisclosureEditorVM()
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
        /// True for a new request (Create), false for a stored one (Update).
        /// </summary>
        public bool InsertMode { get; set; }

        /// <summary>
        /// 0 for a new request; the service assigns the Id on Create.
        /// </summary>
        public int Id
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

        /// <summary>
        /// Name and address of the patient, one line each; the handout prints five lines.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Resources), ErrorMessageResourceName = "ErrMsg_Required")]
        public string NamePat
        {
            get => this._namePat;
            set
            {
                this._namePat = value;
                this.RaisePropertyChanged("NamePat");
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
        /// Order number the registry returns when the request is sent; shown only.
        /// </summary>
        public string RequestNr
        {
            get => this._requestNr;
            set
            {
                this._requestNr = value;
                this.RaisePropertyChanged("RequestNr");
            }
        }

        /// <summary>
        /// The patient's consent to the request; a tick in the editor only, it is not stored.
        /// </summary>
        public bool AssentDisclosure
        {
            get => this._assentDisclosure;
            set
            {
                this._assentDisclosure = value;
                this.RaisePropertyChanged("AssentDisclosure");
            }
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

                EprdDisModelClient model = this.MapToModel();

                // Only an explicit Yes releases the request for transfer.
                if (DialogMessage.Show(w, Resources.Question_DisReleaseForTransfer, Resources.Caption_Attention,
                    MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    model.State = (int)EpsState.Released;
                    model.ReleaseTS = DateTime.Now;
                }

                int rc = this.InsertMode ? model.Create() : model.Update();
                if (rc < 0)
                {
                    // The editor stays open, so the input is not lost.
                    MainModel.Instance.HandleError(this.InsertMode ? Resources.ErrMsg_SaveNewDisclosure : Resources.ErrMsg_UpdateDisclosure,
                        model.LastErrorMessage, model.LastErrorMessageDetails);
                    return;
                }

                // Create set the Id the service assigned.
                this.Id = model.Id;
                // True tells the overview that the request was stored; it closes the window.
                w.DialogResult = true;
            }
            catch (Exception ex)
            {
                MainModel.Instance.HandleError("Fehler beim Speichern einer Selbstauskunft.", ex);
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
            if (!this.AssentDisclosure)
            {
                return Resources.ErrMsg_NoDisclosureWithoutAssent;
            }
            return "";
        }

        public override string OnValidateProperty(string propertyName)
        {
            switch (propertyName)
            {
                case "NamePat":
                    // The handout has five address lines; more would be cut off.
                    if (!string.IsNullOrEmpty(this.NamePat) && this.NamePat.Replace("\r\n", "\n").Split('\n').Length > 5)
                    {
                        return "Es sind höchstens 5 Zeilen möglich.";
                    }
                    break;
                case "InsuranceNr":
                    if (!string.IsNullOrEmpty(this.InsuranceNr) && this.InsuranceNr.Length < 9)
                    {
                        return "Es sind mindestens 9 Zeichen erforderlich.";
                    }
                    break;
                case "Birthday":
                    return BraladorRevocationEditorVM.CheckBirthday(this.Birthday);
            }
            return null;
        }

        #endregion

        #region "Functions"

        private EprdDisModelClient MapToModel()
        {
            return new EprdDisModelClient
            {
                Id = this.Id,
                FkTypist = this.CreatorId,
                State = this.State,
                CreationTS = DateTime.ParseExact(this.CreationDate, "dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture),
                ChangeTS = BraladorRevocationEditorVM.ParseTimeStamp(this.ChangeDate),
                ReleaseTS = BraladorRevocationEditorVM.ParseTimeStamp(this.ReleaseDate),
                TransferTS = BraladorRevocationEditorVM.ParseTimeStamp(this.TransferDate),
                NamePat = this.NamePat,
                InsuranceNr = this.InsuranceNr,
                Birthday = DateTime.ParseExact(this.Birthday, "dd.MM.yyyy", CultureInfo.InvariantCulture),
                SexCode = this.Sex,
                RequestNr = this.RequestNr,
            };
        }

        #endregion
    }
}
