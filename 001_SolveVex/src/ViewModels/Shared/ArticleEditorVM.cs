/*
 * Backs the dialog that creates or edits an internal article. It collects a type, a producer and a
 * description, which carry [Required] attributes, plus a list of identifiers entered one at a time
 * through Input. CmdInsertIdent can run an external product search first, then rejects short or
 * duplicate entries before adding the trimmed text. CmdOK validates the input, checks that a new
 * article does not already exist internally, builds a ProductModelClient whose first ident is
 * primary, and calls Create or Update. EditMode and WithExternalSearch must be set before the
 * commands run; ArticlesVM sets EditMode in its object initializer.
 */
using EPRDCommon.WPF;
using SolveVex.Helper;
using SolveVex.Models;
using SolveVex.Models.Shared;
using SolveVex.Views.Shared;
using EprdEditServiceContracts.CommandModels;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace SolveVex.ViewModels.Shared
{
    public class ArticleEditorVM : EPRDCommon.WPF.ViewModelBase
    {
        /// <summary>
        /// Each instance gets a fresh GUID, so a new article has an Id before Create. Edit mode
        /// overwrites it with the stored Id.
        /// </summary>
        private string _id = Guid.NewGuid().ToString();
        public string Id
        {
            get { return _id;}
            set
            {
                if (value == _id)
                    return;
                _id = value;
                RaisePropertyChanged("Id");
            }
        }

        private string _articleTypeCode;
        /// <summary>
        /// These three [Required] properties use a resource message. CmdOK checks IsValid() before
        /// it saves anything.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Properties.Resources), ErrorMessageResourceName = "ErrMsg_Required")]
        public string ArticleTypeCode
        {
            get { return _articleTypeCode; }
            set
            {
                if(value == _articleTypeCode)
                    return;
                _articleTypeCode = value;
                RaisePropertyChanged("ArticleTypeCode");
            }
        }

        private string _producerCode;
        [Required(ErrorMessageResourceType = typeof(Properties.Resources), ErrorMessageResourceName = "ErrMsg_Required")]
        public string ProducerCode
        {
            get
            {
                return _producerCode;
            }
            set
            {
                if (value == _producerCode)
                    return;
                _producerCode = value;
                RaisePropertyChanged("ProducerCode");            
            }
        }

        private string _description;
        [Required(ErrorMessageResourceType = typeof(Properties.Resources), ErrorMessageResourceName = "ErrMsg_Required")]
        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                if (value == _description)
                    return;
                _description = value;
                RaisePropertyChanged("Description");
            }
        }

        private string _selectedIdent;
        public string SelectedIdent
        {
            get { return _selectedIdent; }
            set
            {
                if (value == _selectedIdent)
                    return;
                _selectedIdent = value;
                RaisePropertyChanged("SelectedIdent");
            }
        }

        /// <summary>
        /// Key-code lists are fetched once per editor through the MainModel singleton when the
        /// instance is created.
        /// </summary>
        public KeyCodesSelection ArticleTypeSel { get; } = MainModel.Instance.GetKeyCodes("ArtikelTyp");
        public KeyCodesSelection ProducerSel { get; } = MainModel.Instance.GetKeyCodes("Hersteller");
        /// <summary>
        /// Order matters: CmdOK marks the first entry as the primary ident.
        /// </summary>
        public ObservableCollection<string> Idents { get; } = new ObservableCollection<string>();

        private string _input = "";
        public string Input
        {
            get
            {
                return _input;
            }
            set
            {
                if (value == _input)
                    return;
                _input = value;
                RaisePropertyChanged("Input");
            }
        }

        private string _message;
        public string Message
        {
            get
            {
                return _message;
            }
            set
            {
                if(value == _message)
                    return;
                _message = value;
                RaisePropertyChanged("Message");
            }
        }

        public bool WithExternalSearch { get; set; }
        public bool EditMode { get; set; }

        public MainVM MainVMInstance { get; } = MainVM.Instance;

        /// <summary>
        /// Only CmdInsertIdent gets a CanExecute, and it returns true. The other commands have
        /// none, so they are always enabled.
        /// </summary>
        public ArticleEditorVM(bool withExternalSearch = true)
        {
            WithExternalSearch = withExternalSearch;
            CmdInsertIdent = new RelayCommand(CmdInsertIdentExecute, CmdInsertIdentCanExecute);
            CmdOK = new RelayCommand(CmdOKExecute);
            CmdCancel = new RelayCommand(CmdCancelExecute);
            CmdDeleteSelectedIdent = new RelayCommand(CmdDeleteSelectedIdentExecute);
        }

        // ----------------------------------------------------------------------------
        public ICommand CmdInsertIdent { get; }
        public void CmdInsertIdentExecute(object source)
        {
            try
            {
                // At least three characters are needed after trimming. For example, " ab " trims
                // to "ab", whose length of 2 ends the method.
                if (Input?.Trim().Length < 3) // drei Zeichen werden mind benoetigt
                    return;

                // When the external search finds a product, it has already shown an info dialog
                // and nothing is added. When it finds none, it may itself add the returned
                // reference number, and the typed text is then still considered for adding.
                if(WithExternalSearch && SearchExternalArticle(Input))
                    return;

                // check duplicates
                if (Idents.Where(x => x.ToLower() == Input.Trim().ToLower()).ToArray().Any())
                    return;

                // The trimmed text is checked and stored; longer input is silently left in the box.
                if (Input?.Trim().Length <= 20) // database accepts at most 20 chars
                {
                    // This is reached only when no case-insensitive duplicate exists. For example,
                    // "ab12" is refused if "AB12" is already listed.
                    Idents.Add(Input.Trim());
                    // Clearing Input raises PropertyChanged, so the bound text box empties after a
                    // successful add.
                    Input = "";
                }
            }
            catch (Exception ex)
            {
                // Exceptions are reported through HandleError rather than propagated to the
                // command caller.
                MainModel.Instance.HandleError("Fehler beim Einfügen einer Identifikation.", ex);
            }
        }
        // ----------------------------------------------------------------------------
        public bool CmdInsertIdentCanExecute(object source)
        {
            return true;
        }

        // ----------------------------------------------------------------------------
        public ICommand CmdDeleteSelectedIdent { get; }
        public void CmdDeleteSelectedIdentExecute(object source)
        {
            // Remove takes out the first string equal to the selection. A null selection means no
            // row is chosen and nothing happens.
            if (SelectedIdent != null)
                Idents.Remove(SelectedIdent);
        }

        // ----------------------------------------------------------------------------
        public ICommand CmdOK { get; }
        public void CmdOKExecute(object source)
        {
            try
            {
                // Failed validation never saves: the object error is shown if there is one,
                // otherwise a message (the general input-error text if none is shown yet).
                if (!IsValid())
                {
                    if (!string.IsNullOrEmpty(Error))
                    {
                        Message = Error;
                        return;
                    }
                    else if (string.IsNullOrEmpty(Message))
                        Message = Properties.Resources.ErrMsg_InputHasErrors;
                    // Every invalid path returns here without saving, leaving the dialog open for
                    // correction.
                    return;
                }

                if (!EditMode)  // in edit mode the article already exists
                {   // Check if the inserted product exists internally
                    // The existence check runs only in create mode and uses all entered idents
                    // together with the producer code.
                    if (MainVM.Instance.InternalProductExists(Idents, ProducerCode) == true)
                    {
                        Message = "Der Artikel wurde schon intern gespeichert.";
                        return;
                    }
                }

                // Editor fields are mapped onto the model: Description becomes ProductName and
                // ArticleTypeCode becomes ProductTypeCode.
                ProductModelClient model = new ProductModelClient()
                {
                    Id = Id,
                    ProducerCode = ProducerCode,
                    ProductTypeCode = ArticleTypeCode,
                    ProductName = Description,
                };

                // Idents are numbered by list position. For ["A1","B2","C3"], IsPrimary comes out
                // as 1, 0, 0.
                int isPrimary = 1;
                foreach (string ident in Idents)
                { // first ident must have 1 (primary)
                    model.Idents.Add(new ProductIdentModel() { Ident = ident, IsPrimary = isPrimary });
                    isPrimary = 0; // secondary... 
                }

                int result = 0;
                if (EditMode)
                    result = model.Update();
                else
                    result = model.Create();

                // A negative result signals failure. The model's error text and details are shown,
                // and the dialog stays open.
                if (result < 0)
                {
                    MainModel.Instance.HandleError(model.LastErrorMessage, model.LastErrorMessageDetails);
                    return;
                }

                // Setting DialogResult closes the dialog and makes ShowDialog return true, which
                // ArticlesVM uses to re-run its search. This happens only when the command
                // parameter is the window.
                if (source is Window dlg)
                    dlg.DialogResult = true;
            }
            catch (Exception ex)
            {
                MainModel.Instance.HandleError("Fehler beim Speichern eines internen Artikels.", ex);
            }
        }

        // ----------------------------------------------------------------------------
        public ICommand CmdCancel { get; }
        public void CmdCancelExecute(object source)
        {
            // The command parameter must be the dialog window; otherwise nothing happens.
            if (source is Window window)
            {
                LocalizationHelper lh = new LocalizationHelper();
                DialogMessage dm = new DialogMessage(Application.Current.MainWindow,
                    lh.QuestionAbortEdit, lh.CaptionAttention, MessageBoxButton.YesNo, MessageBoxImage.Question);
                // Close without a DialogResult makes the caller's ShowDialog return false, so
                // ArticlesVM skips its refresh.
                if (dm.ShowDialog() == true)
                    window.Close();
            }
        }

        // ----------------------------------------------------------------------------
        public override string OnValidateProperty(string propertyName)
        {
            return "";
        }
        // ----------------------------------------------------------------------------
        public override string OnValidateObject()
        {
            // An empty ident list is the only object-level rule here; property-level checks come
            // from the [Required] attributes.
            if (!Idents.Any())
                return "Es muss eine Artikel-Identifikation angegeben werden.";
            return "";
        }


        // ----------------------------------------------------------------------------
        /// <summary>
        /// Returns true if the product was found externally
        /// </summary>
        /// <param name="searchText"></param>
        /// <returns></returns>
        private bool SearchExternalArticle(string searchText)
        {
            // Null, empty or whitespace-only text skips the query and reports "not found".
            if (string.IsNullOrEmpty(searchText?.Trim()))
                return false;

            ProductSearchResModel searchResult = MainVM.Instance.SearchProduct(searchText, true);
            if (searchResult == null)
                return false;

            // Returning true tells CmdInsertIdentExecute to add nothing, because the article is
            // already known.
            if (searchResult.FoundProducts > 0)
            {
                DialogMessage dm = new DialogMessage(Application.Current.MainWindow, Properties.Resources.Msg_ProductFound, Properties.Resources.Caption_Info,
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                dm.ShowDialog();
                return true;
            }
            else
            {
                // The 20-character limit from CmdInsertIdentExecute also applies to the returned
                // reference number. A longer number only shows an error. A shorter one is added
                // unless present, using a case-sensitive Contains, unlike the case-insensitive
                // duplicate check in CmdInsertIdentExecute.
                if (searchResult.RefNumber.Length > 20)
                {
                    DialogMessage.Show(Properties.Resources.ErrMsg_ArticleIdentToLong, "Fehler", MessageBoxButton.OK);
                }
                else if(!Idents.Contains(searchResult.RefNumber))
                {
                    Idents.Add(searchResult.RefNumber);
                }
            }
            // False lets the caller continue and consider adding the typed text itself.
            return false;
        }
    }
}
