/*
 * Drives the overview of internal articles. It owns a SearchArticlesVM set up with three search
 * fields, shows its results through a SearchArticlesPage bound to this instance, and offers new,
 * edit, delete and double-click commands. Each command that changes data opens a modal editor or
 * confirmation and, on success, re-runs SearchGroup.Search so the grid shows the change. Command
 * availability depends on the selected row and on the user's roles from MainVM.
 * OnSelectedRowChanged re-queries all four commands whenever the search group reports a new
 * selection. The constructor ends with an initial search.
 */
using EPRDCommon.WPF;
using SolveVex.Helper;
using SolveVex.Models;
using SolveVex.Models.Shared;
using SolveVex.Properties;
using SolveVex.Views.Shared;
using Svg2Xaml;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;


namespace SolveVex.ViewModels.Shared
{
    public class ArticlesVM : EPRDCommon.WPF.ViewModelBase
    {
        private DrawingImage _logo;
        public DrawingImage Logo
        {
            get
            {
                // The logo is loaded on first access and cached. If the resource is missing, it
                // stays null and loading is retried on the next get.
                if (_logo == null)
                {
                    var logoUri = new Uri($"pack://application:,,,/Resources/EPRD_Logo.svg", UriKind.RelativeOrAbsolute);
                    var resourceStream = Application.GetResourceStream(logoUri);
                    if (resourceStream != null)
                        using (resourceStream.Stream)
                            _logo = Svg2Xaml.SvgReader.Load(resourceStream.Stream);
                }
                return _logo;
            }
        }
        private string _currentSearchHeader;
        public string CurrentSearchHeader
        {
            get { return _currentSearchHeader; }
            set
            {
                _currentSearchHeader = value;
                RaisePropertyChanged(nameof(CurrentSearchHeader));
            }
        }
        private Page _activeGridPage;
        public Page ActiveGridPage
        {
            get { return _activeGridPage; }
            set
            {
                _activeGridPage = value;
                RaisePropertyChanged("ActiveGridPage");
            }
        }


        private SearchArticlesVM _searchGroup;
        public SearchArticlesVM SearchGroup
        {
            get
            {
                return _searchGroup;
            }
            set
            {
                _searchGroup = value;
                RaisePropertyChanged(nameof(SearchGroup));
            }
        }

        // ------------------------------------------------
        public ArticlesVM()
        {
            CurrentSearchHeader = Resources.Caption_InternalArticlesOwerview;

            // The three strings become the base class's initial SearchField1 to SearchField3
            // values.
            SearchGroup = new SearchArticlesVM("optArticleNr", "optArticleName", "optProducer");
            // The handler is subscribed before the initial search, so selection changes from the
            // first result already update the command states.
            SearchGroup.OnSelectedRowChanged += OnSelectedRowChanged;
            // The grid page binds to this view model, not to SearchGroup.
            ActiveGridPage = new SearchArticlesPage() { DataContext = this };

            CmdDblClickSearchResRow = new RelayCommand(CmdDblClickSearchResRowExecute, CmdDblClickSearchResRowCanExecute);
            CmdNewArticle = new RelayCommand(CmdNewArticleExecute, CmdNewArticleCanExecute);
            CmdEditArticle = new RelayCommand(CmdEditArticleExecute, CmdEditArticleCanExecute);
            CmdDeleteArticle = new RelayCommand(CmdDeleteArticleExecute, CmdDeleteArticleCanExecute);

            // The commands are created before this first search runs.
            SearchGroup.Search();
        }

        // ----------------------------------------------------
        public ICommand CmdDblClickSearchResRow { get; set; }
        public void CmdDblClickSearchResRowExecute(object source)
        {
            // A double-click edits under the same role check as CmdEditArticleCanExecute.
            if (CmdEditArticleCanExecute(source))
                CmdEditArticleExecute(source);
        }
        public bool CmdDblClickSearchResRowCanExecute(object source)
        {
            // Any selection enables the double-click; the role check happens inside the execute
            // method.
            return SearchGroup.SelectedRow != null;
        }

        // ----------------------------------------------------
        public ICommand CmdNewArticle { get; }
        public void CmdNewArticleExecute(object source)
        {
            // A new editor keeps EditMode false, so its OK command calls Create and checks for an
            // existing internal article first.
            var editorVM = new ArticleEditorVM(true);
            ArticleEditorPage editor = new ArticleEditorPage()
            {
                Owner = Application.Current.MainWindow,
                Title = Properties.Resources.Caption_NewInternalArticle,
                DataContext = editorVM,
            };

            // The list is refreshed only when the editor reports a successful save through a true
            // DialogResult.
            if (editor.ShowDialog() == true)
            {
                SearchGroup.Search();
            }

        }
        // ----------------------------------------------------
        public bool CmdNewArticleCanExecute(object source)
        {
            // Users in the role "Aufnehmender" cannot create articles.
            return !MainVM.Instance.IsUserInRole("Aufnehmender");
        }

        // ----------------------------------------------------
        public ICommand CmdEditArticle { get; }
        public bool CmdEditArticleCanExecute(object source)
        {
            if (SearchGroup.SelectedRow == null)
                return false;

            // Users in the role "Erfasser" cannot edit, both through the button and through a
            // double-click.
            if (MainVM.Instance.IsUserInRole("Erfasser"))
                return false;

            return true;
        }
        public void CmdEditArticleExecute(object source)
        {
            try
            {
                var item = SearchGroup.SelectedRow;
                if (item == null)
                    return;

                ProductModelClient model = new ProductModelClient()
                {
                    Id = item.Id,
                };

                // Only the row's Id is used; the full article is re-read from the model before
                // editing. A negative result aborts with the model's error.
                if (model.Read() < 0)
                {
                    MainModel.Instance.HandleError(model.LastErrorMessage, model.LastErrorMessageDetails);
                    return;
                }

                // EditMode true makes the editor's OK command call Update and skip the
                // internal-existence check.
                ArticleEditorVM editorVM = new ArticleEditorVM()
                {
                    Id = model.Id,
                    ProducerCode = model.ProducerCode,
                    ArticleTypeCode = model.ProductTypeCode,
                    Description = model.ProductName,

                    EditMode = true,
                };

                // Idents are copied in the model's order, so the first one stays primary when the
                // editor saves them back.
                foreach (var ident in model.Idents)
                {
                    editorVM.Idents.Add(ident.Ident);
                }

                ArticleEditorPage editor = new ArticleEditorPage()
                {
                    Owner = Application.Current.MainWindow,
                    Title = Properties.Resources.Caption_EditInternalArticle,
                    DataContext = editorVM,
                };

                if (editor.ShowDialog() == true)
                {
                    SearchGroup.Search();
                }
            }
            catch (Exception ex)
            {
                MainModel.Instance.HandleError("Fehler beim Abruf eines internen Artikels!", ex);
            }
        }

        // ----------------------------------------------------
        public ICommand CmdDeleteArticle { get; }
        public bool CmdDeleteArticleCanExecute(object source)
        {
            // Deleting needs only a selection; no role is checked.
            if (SearchGroup.SelectedRow != null)
                return true;
            return false;
        }
        public void CmdDeleteArticleExecute(object source)
        {
            if (SearchGroup.SelectedRow != null)
            {
                try
                {
                    DialogMessage dlg = new DialogMessage(Application.Current.MainWindow, Resources.Question_Delete, Resources.Caption_Attention, MessageBoxButton.YesNo, MessageBoxImage.Asterisk);
                    // Any answer other than true, such as No or closing the dialog, cancels the
                    // delete.
                    if (dlg.ShowDialog() != true)
                        return;

                    var item = SearchGroup.SelectedRow;

                    ProductModelClient model = new ProductModelClient()
                    {
                        Id = item.Id,
                    };

                    // On failure, the error is shown and the list is not refreshed.
                    if (model.Delete() < 0)
                    {
                        MainModel.Instance.HandleError(model.LastErrorMessage, model.LastErrorMessageDetails);
                        return;
                    }
                    SearchGroup.Search();
                }
                catch (Exception ex)
                {
                    MainModel.Instance.HandleError("Fehler beim Löschen eines internen Artikels!", ex);
                }
            }
        }

        public override string OnValidateProperty(string propertyName)
        {
            return "";
        }
        public override string OnValidateObject()
        {
            return "";
        }

        /// <summary>
        /// Raises CanExecuteChanged on all four commands, including CmdNewArticle, whose condition
        /// does not depend on the selection.
        /// </summary>
        private void OnSelectedRowChanged()
        {
            (CmdDblClickSearchResRow as RelayCommand)?.RaiseCanExecuteChanged();
            (CmdNewArticle as RelayCommand)?.RaiseCanExecuteChanged();
            (CmdEditArticle as RelayCommand)?.RaiseCanExecuteChanged();
            (CmdDeleteArticle as RelayCommand)?.RaiseCanExecuteChanged();
        }

    }
}
