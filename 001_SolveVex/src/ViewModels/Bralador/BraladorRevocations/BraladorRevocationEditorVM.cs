/*
 * Collects a revocation's IK, its four consents and the shared patient fields, checks them and
 * stores them as an EprdRevocModelClient. When OK is pressed the base class first runs the field
 * rules (the IK rule here, the insurance number and birthday rules in the base), then the sex
 * check, then OnValidateRecord for the consents; only after these pass does Store map the input,
 * ask about release and create or update. Each consent is an int behind a Y/N pair of bools, and
 * SetAssent keeps both bools of a pair in step. Validating the IK can also fill in InsuranceNr.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Text;
using System.Windows;
using SolveVex.Models;
using SolveVex.Models.Bralador.EprdRevocations;
using SolveVex.Properties;
using EprdEditServiceContracts.CommandModels;
using xprocs;

namespace SolveVex.ViewModels.Bralador.BraladorRevocations
{
    /// <summary>
    /// View model of the revocation editor window: validates the input, optionally releases the
    /// revocation for transfer and stores it through EprdRevocModelClient.
    /// </summary>
    public class BraladorRevocationEditorVM : BraladorEditorBaseVM
    {
        #region "Attribute"

        /// <summary>
        /// A string here, passed to the model unchanged; no rule checks it.
        /// </summary>
        private string _id;
        private string _insuranceInstitutionNr;
        private string _insuranceInstitutionNrHint;
        /// <summary>
        /// Filled on first read of InsuranceInstitutionNrSel and kept for the life of the view
        /// model.
        /// </summary>
        private Dictionary<string, string> _insuranceInstitutionNrSel;

        #endregion

        #region "Properties"

        public string Id
        {
            get => this._id;
            set
            {
                this._id = value;
                this.RaisePropertyChanged("Id");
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
                // The keys of this list are the values the IK rule accepts besides a real IK, and
                // they are also what triggers generating an insurance number.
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
                // Built once from the substitute list: two heading lines followed by one line per
                // substitute IK, each line ending in a newline.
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
            // Ticking Y stores 1 in AssentReg and raises change notices for both AssentRegY and
            // AssentRegN, so the N button's binding rereads and shows false.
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

        protected override string SaveErrorText => "Fehler beim Speichern eines Widerrufs.";

        protected override bool Store(Window w)
        {
            EprdRevocModelClient model = this.MapToModel();

            // A Yes overrides the mapped State and ReleaseTS; after a No the mapped values are
            // sent unchanged.
            if (AskRelease(w, Resources.Question_RevocReleaseForTransfer))
            {
                model.State = (int)EpsState.Released;
                model.ReleaseTS = DateTime.Now;
            }

            // Only a negative return counts as failure; zero or a positive value is treated as
            // success.
            int rc = this.InsertMode ? model.Create() : model.Update();
            if (rc < 0)
            {
                // The message is chosen by mode, and the service's own error text and details are
                // passed along with it.
                MainModel.Instance.HandleError(this.InsertMode ? Resources.ErrMsg_SaveNewRevocation : Resources.ErrMsg_UpdateRevocation,
                    model.LastErrorMessage, model.LastErrorMessageDetails);
                return false;
            }
            return true;
        }

        #endregion

        #region "DataErrorInfo"

        /// <summary>
        /// An empty string means the rule passes. For example, AssentReg 1, AssentWarn 0,
        /// AssentSave -1 and AssentStat 1 fail because AssentSave is still unanswered.
        /// </summary>
        protected override string OnValidateRecord()
        {
            // A revocation states each of the four consents, so none may be left unanswered.
            if (this.AssentReg == -1 || this.AssentWarn == -1 || this.AssentSave == -1 || this.AssentStat == -1)
            {
                return Resources.ErrMsg_AllAssentsMustBySet;
            }
            return "";
        }

        public override string OnValidateProperty(string propertyName)
        {
            // Either a valid 9-digit IK or one of the substitute IKs, as in the case editor.
            if (propertyName == "InsuranceInstitutionNr")
            {
                // The ?? "" is needed because Dictionary.ContainsKey throws on a null key, and the
                // field is null until the user enters something.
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
                    // Two digits each for year, month, day, hour, minute and second, plus three
                    // for milliseconds, give 15 characters, enough for the base rule's 9-character
                    // minimum. This only fills an empty number and never overwrites one, and it
                    // happens during validation, so the number shows up in the form.
                    this.InsuranceNr = DateTime.Now.ToString("yyMMddHHmmssfff");
                }
                return null;
            }
            // Every other property, including InsuranceNr and Birthday, is checked by the base
            // class's rules.
            return base.OnValidateProperty(propertyName);
        }

        #endregion

        #region "Functions"

        /// <summary>
        /// name is the int property's name; adding "Y" and "N" gives the names of its two bool
        /// properties.
        /// </summary>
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

        /// <summary>
        /// ParseExact throws a FormatException on an empty or differently formatted CreationDate or
        /// Birthday; the base OK handler catches it and shows SaveErrorText.
        /// </summary>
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
