using System;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Windows;
using SolveVex.Models;
using SolveVex.Models.Bralador.EprdDisclosures;
using SolveVex.Properties;
using EprdEditServiceContracts.CommandModels;

namespace SolveVex.ViewModels.Bralador.BraladorDisclosures
{
    /// <summary>
    /// View model of the self-disclosure editor window: validates the input, optionally releases
    /// the request for transfer and stores it through EprdDisModelClient.
    /// </summary>
    public class BraladorDisclosureEditorVM : BraladorEditorBaseVM
    {
        #region "Attribute"

        private int _id;
        private string _namePat;
        private string _requestNr;
        private bool _assentDisclosure;

        #endregion

        #region "Properties"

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

        protected override string SaveErrorText => "Fehler beim Speichern einer Selbstauskunft.";

        protected override bool Store(Window w)
        {
            EprdDisModelClient model = this.MapToModel();

            if (AskRelease(w, Resources.Question_DisReleaseForTransfer))
            {
                model.State = (int)EpsState.Released;
                model.ReleaseTS = DateTime.Now;
            }

            int rc = this.InsertMode ? model.Create() : model.Update();
            if (rc < 0)
            {
                MainModel.Instance.HandleError(this.InsertMode ? Resources.ErrMsg_SaveNewDisclosure : Resources.ErrMsg_UpdateDisclosure,
                    model.LastErrorMessage, model.LastErrorMessageDetails);
                return false;
            }

            return true;
        }

        #endregion

        #region "DataErrorInfo"

        protected override string OnValidateRecord()
        {
            if (!this.AssentDisclosure)
            {
                return Resources.ErrMsg_NoDisclosureWithoutAssent;
            }
            return "";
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
                ChangeTS = ParseTimeStamp(this.ChangeDate),
                ReleaseTS = ParseTimeStamp(this.ReleaseDate),
                TransferTS = ParseTimeStamp(this.TransferDate),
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
