/*
 * Drives the dialog for entering an article line: article number, type, producer, description, lot
 * or serial number, amount and unit. The constructor loads key codes from MainModel into three
 * KeyCodesSelection objects for the combo boxes. CmdOK closes the window only when the inherited
 * IsValid check passes. CmdStartScan searches the QuickScan text through MainVM and copies the
 * first product found into the fields. If nothing is found, it offers to create a new internal
 * article and then repeats the search. Lot and serial number from the search result then overwrite
 * the fields when they are present.
 */
using SolveVex.Models;
using SolveVex.Models.Shared;
using SolveVex.Properties;
using EPRDCommon.WPF;
using SolveVex.Views.Shared;
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using xprocs;

namespace SolveVex.ViewModels.Shared
{
    /// <summary>
    /// DialogOPArticleVM ist die VM für den Artikel-Dialog.
    /// </summary>
    public class DialogOPArticleVM : ViewModelBase
    {

        #region Bindable properties
        
        /// <summary>
        /// Provides MainVM instance
        /// </summary>
        public MainVM MainVMInstance { get; } = MainVM.Instance;

        /// <summary>
        /// Id
        /// </summary>
        private string _id;
        /// <summary>
        /// Any non-null Id, even an empty string, makes EditMode true and NotEditMode false. Both
        /// are computed from _id on each read, and this setter raises a change only for Id itself.
        /// </summary>
        public string Id
        {
            get => _id;
            set
            {
                if (_id == value) return;
                _id = value;
                RaisePropertyChanged(nameof(Id));
            }
        }

        /// <summary>
        /// Id != null.
        /// </summary>
        public bool EditMode => _id != null;

        /// <summary>
        /// Id == null.
        /// </summary>
        public bool NotEditMode => _id == null;

        /// <summary>
        /// QuickScan
        /// </summary>
        private string _quickScan;
        /// <summary>
        /// Holds the scanned or typed text. CmdStartScanExecute clears it after each search and
        /// refills it only for the repeat search after a new article has been created.
        /// </summary>
        public string QuickScan
        {
            get => _quickScan;
            set
            {
                if (_quickScan == value) return;
                _quickScan = value;
                RaisePropertyChanged(nameof(QuickScan));
            }
        }

        /// <summary>
        /// ArticleNr
        /// </summary>
        private string _articleNr;
        /// <summary>
        /// The error text comes from the ErrMsg_Required resource. ArticleType, Producer,
        /// Description, Amount and Unit carry the same attribute, while Lot and SerialNumber are
        /// checked as a pair in OnValidateObject.
        /// </summary>
        [Required(ErrorMessageResourceType =
                     typeof (Resources),
                 ErrorMessageResourceName = "ErrMsg_Required")]
        public string ArticleNr
        {
            get => _articleNr;
            set
            {
                if (_articleNr == value) return;
                _articleNr = value;
                RaisePropertyChanged(nameof(ArticleNr));
            }
        }

        /// <summary>
        /// ArticleType
        /// </summary>
        private string _articleType;
        [Required(ErrorMessageResourceType =
                     typeof(Resources),
                 ErrorMessageResourceName = "ErrMsg_Required")]
        public string ArticleType
        {
            get => _articleType;
            set
            {
                if (_articleType == value) return;
                _articleType = value;
                RaisePropertyChanged(nameof(ArticleType));
            }
        }
        private KeyCodesSelection _articleTypeSel = new KeyCodesSelection();
        public KeyCodesSelection ArticleTypeSel
        {
            get => _articleTypeSel;
            set
            {
                if (ReferenceEquals(_articleTypeSel, value)) return;
                _articleTypeSel = value;
                RaisePropertyChanged(nameof(ArticleTypeSel));
            }
        }

        /// <summary>
        /// Producer
        /// </summary>
        private string _producer;
        [Required(ErrorMessageResourceType =
                     typeof(Resources),
                 ErrorMessageResourceName = "ErrMsg_Required")]
        public string Producer
        {
            get => _producer;
            set
            {
                if (_producer == value) return;
                _producer = value;
                // Extend the existing local keycodes
                {
                    // Keys is searched for the entry with the key "Hersteller", whose Value.Keys
                    // holds the producer codes already known locally. If no such entry exists,
                    // nothing is reloaded.
                    var producersKeyCodes = MainModel.Instance.Keys.Where(
                        t => t.Key == "Hersteller").ToArray();
                    if (producersKeyCodes.Any())
                    {
                        // If we have a new producer: Update keys,
                        // and re-populate the ComboBox item collection
                        if (!producersKeyCodes.First().Value.Keys.Contains(_producer))
                        {
                            MainModel.Instance.UpdateKeys("Hersteller");
                            MainModel.Instance.GetKeyCodes("Hersteller", ProducerSel);
                        }
                    }
                }
                RaisePropertyChanged(nameof(Producer));
            }
        }
        private KeyCodesSelection _producerSel = new KeyCodesSelection();
        public KeyCodesSelection ProducerSel
        {
            get => _producerSel;
            set
            {
                if (ReferenceEquals(_producerSel, value)) return;
                _producerSel = value;
                RaisePropertyChanged(nameof(ProducerSel));
            }
        }

        /// <summary>
        /// Description
        /// </summary>
        private string _description;
        [Required(ErrorMessageResourceType =
                     typeof(Resources),
                 ErrorMessageResourceName = "ErrMsg_Required")]
        public string Description
        {
            get => _description;
            set
            {
                if (_description == value) return;
                _description = value;
                RaisePropertyChanged(nameof(Description));
            }
        }

        /// <summary>
        /// Lot
        /// </summary>
        private string _lot;
        public string Lot
        {
            get => _lot;
            set
            {
                if (_lot == value) return;
                _lot = value;

                RaisePropertyChanged(nameof(Lot));
            }
        }

        /// <summary>
        /// SerialNumber
        /// </summary>
        private string _serialNumber;
        public string SerialNumber
        {
            get => _serialNumber;
            set
            {
                if (_serialNumber == value) return;
                _serialNumber = value;
                RaisePropertyChanged(nameof(SerialNumber));
            }
        }

        /// <summary>
        /// Amount
        /// </summary>
        private string _amount;
        [Required(ErrorMessageResourceType =
                     typeof (Resources),
                 ErrorMessageResourceName = "ErrMsg_Required")]
        public string Amount
        {
            get => _amount;
            set
            {
                if (_amount == value) return;
                _amount = value;
                RaisePropertyChanged(nameof(Amount));
            }
        }

        /// <summary>
        /// Unit
        /// </summary>
        private string _unit;
        [Required(ErrorMessageResourceType =
                     typeof(Resources),
                 ErrorMessageResourceName = "ErrMsg_Required")]
        public string Unit
        {
            get => _unit;
            set
            {
                if (_unit == value) return;
                _unit = value;
                RaisePropertyChanged(nameof(Unit));
            }
        }
        private KeyCodesSelection _unitSel = new KeyCodesSelection();
        public KeyCodesSelection UnitSel
        {
            get => _unitSel;
            set
            {
                if (ReferenceEquals(_unitSel, value)) return;
                _unitSel = value;
                RaisePropertyChanged(nameof(UnitSel));
            }
        }

        #endregion


        //==========================================

        #region Constructor

        /// <summary>
        /// Constructor of class DialogOPArticleVM
        /// </summary>
        public DialogOPArticleVM()
        {
            // Get key codes used as combo box items
            MainModel.Instance.GetKeyCodes("ArtikelTyp", ArticleTypeSel);
            // The selections passed here are the instances created by the field initializers,
            // which run before this constructor body; each is filled with the key codes stored
            // under its key name.
            MainModel.Instance.GetKeyCodes("Hersteller", ProducerSel);
            MainModel.Instance.GetKeyCodes("Einheit", UnitSel);

            // Define commands
            CmdOK = new RelayCommand(CmdOKExecute);
            CmdCancel = new RelayCommand(CmdCancelExecute);
            CmdStartScan = new RelayCommand(CmdStartScanExecute);
        }

        #endregion

        //==========================================

        #region OnValidateObject

        public override string OnValidateObject()
        {
            // Check that lot or serial number is specified
            if (string.IsNullOrEmpty(Lot?.Trim()) && string.IsNullOrEmpty(SerialNumber?.Trim()))
                return Resources.ErrMsg_LotOrSerialNrRequired;
            // Reached only when Lot or SerialNumber has a non-blank character. A whitespace-only
            // value counts as missing, so Lot "  " with SerialNumber null returns the error above.
            return "";
        }

        #endregion

        #region OnValidateProperty

        /// <summary>
        /// Only Amount has a check here; every other name returns no error. The checks run in order
        /// and stop at the first failure: empty, then not numeric according to
        /// StrFunctions.IsNumericDouble, then above 10000.
        /// </summary>
        public override string OnValidateProperty(string propertyName)
        {
            switch (propertyName)
            {
                case nameof(Amount):
                    if (string.IsNullOrEmpty(Amount))
                        return Resources.ErrMsg_Required;
                    if (!StrFunctions.IsNumericDouble(Amount))
                        return Resources.ErrMsg_InvalidAmount;
                    // Decimal.Parse uses the current culture. The limit allows 10000 itself:
                    // "10000" passes, while "10001" fails.
                    if (Decimal.Parse(Amount) > 10000)
                        return Resources.ErrMsg_InvalidAmount;
                    break;
            }

            return "";
        }
        #endregion

        #region commands

        // OK

        public ICommand CmdOK { get; }

        /// <summary>
        /// When IsValid fails, the method returns without a result and the dialog stays open.
        /// </summary>
        public void CmdOKExecute(object source)
        {
            // Validate
            if (!IsValid()) return;

            // Return dialog result "true"
            var w = (Window)source;
            // The cast above throws for a parameter that is not a Window; a null parameter passes
            // the cast and leaves the window open.
            if (w != null)
                w.DialogResult = true;
        }

        // Cancel

        public ICommand CmdCancel { get; }
        public void CmdCancelExecute(object source)
        {
            // Same cast as in CmdOKExecute. Cancel skips validation, so an incomplete form can
            // still be dismissed.
            var w = (Window)source;
            if (w != null)
                w.DialogResult = false;
        }

        // Start Scan

        public ICommand CmdStartScan { get; }
        /// <summary>
        /// Runs the quick scan. Any exception thrown inside the try, including one from the dialogs
        /// opened here, is passed to MainModel.HandleError. The fields keep whatever values were
        /// set before the failure.
        /// </summary>
        public void CmdStartScanExecute(object source)
        {
            try
            {
                // If QuickScan string is too short: Ignore
                if ((QuickScan?.Trim().Length ?? 0) < 3) return;

                // Search product
                var scanText = QuickScan;
                // The length check above trims first, so " ab " counts as 2 characters and is
                // ignored, while "abc" is searched. scanText keeps the untrimmed text.
                var res = MainVM.Instance.SearchProduct(scanText, false);
                // The scan field is cleared before the results are applied, so the next scan
                // starts empty; scanText keeps the text for a re-run below.
                QuickScan = "";
                if (res.Products != null && res.Products.Any())
                {
                    // Only the first product of the result is used. Lot and SerialNumber are
                    // cleared so that values from an earlier article do not remain; the lines
                    // after the branch may fill them again from the result.
                    var prod = res.Products[0];
                    ArticleNr = prod.ProductNumber;
                    ArticleType = prod.ProductTypeCode;
                    Producer = prod.ProducerCode;
                    Description = prod.ProductName;
                    Lot = null;
                    SerialNumber = null;
                }
                else if (string.IsNullOrEmpty(ArticleNr))  // A product was not found and ArticleNr not supplied.
                {
                    // The offer is made only while the fields hold no article number; if they
                    // already hold one, a failed search leaves them unchanged.
                    var msg = "Es wurde kein Artikel gefunden.\r\n" +
                              "Möchten Sie einen neuen internen Artikel anlegen?";
                    if (DialogMessage.Show(Application.Current.MainWindow, msg, Resources.Caption_Attention,
                            MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        // The new article editor starts with empty input; when the search returned
                        // a reference number, that number is added to its Idents.
                        var newArtVm = new ArticleEditorVM(true) { Input = "" };
                        if (res != null && !string.IsNullOrEmpty(res.RefNumber))
                            newArtVm.Idents.Add(res.RefNumber);
                        var dlg = new ArticleEditorPage
                        {
                            Owner = Application.Current.MainWindow,
                            Title = Resources.Caption_NewInternalArticle,
                            DataContext = newArtVm
                        };
                        // After the new article is saved the same scan text is searched again,
                        // so the new article is found and fills the fields.
                        if (dlg.ShowDialog() == true)
                        {
                            QuickScan = scanText;
                            CmdStartScanExecute(source);
                        }
                    }
                }

                // If res contains any lot or sn info: Update fields
                if (!string.IsNullOrEmpty(res.Lot)) Lot = res.Lot;
                // These lines run after the branch whichever way it went, including after a
                // repeated search has returned. Non-empty lot and serial values from this first
                // result are then applied, and empty ones leave the fields as they are.
                if (!string.IsNullOrEmpty(res.SerialNumber)) SerialNumber = res.SerialNumber;
            }
            catch (Exception ex)
            {
                MainModel.Instance.HandleError("Fehler bei der Artikelsuche.", ex);
            }
        }

        #endregion
    }
}
