using System;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Windows;
using System.Windows.Input;
using SolveVex.Models;
using SolveVex.Properties;
using SolveVex.Views.Shared;
using EPRDCommon.WPF;
using xprocs;

namespace SolveVex.ViewModels.Bralador
{
    /// <summary>
    /// Shared part of the revocation and self-disclosure editor windows: record state, time
    /// stamps, insurance number, birthday and sex with their rules, and the OK/Cancel commands.
    /// Subclasses store the record and add their own fields and rules.
    /// </summary>
    public abstract class BraladorEditorBaseVM : ViewModelBase
    {
        #region "Attribute"

        private string _message;
        private int _state;
        private string _creatorId;
        private string _creatorDisplayName;
        private string _creationDate;
        private string _changeDate;
        private string _releaseDate;
        private string _transferDate;
        private string _insuranceNr;
        private string _birthday;

        #endregion

        #region "Konstruktor"

        protected BraladorEditorBaseVM()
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
        /// True for a new record (Create), false for a stored one (Update).
        /// </summary>
        public bool InsertMode { get; set; }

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

                // On an error the editor stays open, so the input is not lost.
                if (!this.Store(w))
                {
                    return;
                }

                // True tells the overview that the record was stored; it closes the window.
                w.DialogResult = true;
            }
            catch (Exception ex)
            {
                MainModel.Instance.HandleError(this.SaveErrorText, ex);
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

        /// <summary>
        /// Stores the valid input (Create or Update by InsertMode) after asking in window w
        /// whether to release it for transfer; false after a reported error.
        /// </summary>
        protected abstract bool Store(Window w);

        /// <summary>
        /// Message shown when storing throws.
        /// </summary>
        protected abstract string SaveErrorText { get; }

        /// <summary>
        /// Only an explicit Yes releases the record for transfer.
        /// </summary>
        protected static bool AskRelease(Window w, string question)
        {
            return DialogMessage.Show(w, question, Resources.Caption_Attention,
                MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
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
            return this.OnValidateRecord();
        }

        /// <summary>
        /// The subclass's object rules, checked after the sex.
        /// </summary>
        protected abstract string OnValidateRecord();

        public override string OnValidateProperty(string propertyName)
        {
            switch (propertyName)
            {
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
        private static string CheckBirthday(string birthday)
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
        protected static DateTime? ParseTimeStamp(string value)
        {
            return string.IsNullOrEmpty(value) ? default(DateTime?) : DateTime.ParseExact(value, "dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture);
        }

        #endregion
    }
}
