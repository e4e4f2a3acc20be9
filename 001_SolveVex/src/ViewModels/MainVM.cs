/*
 * Holds the single application-wide view model. It keeps the signed-in user's data, routes
 * ProgressHelper events into bindable status, output and progress properties, and switches
 * ActivePage between a login page and content pages that are created once and cached in Pages. The
 * constructor runs in a fixed order: it subscribes to events, reads the screen settings, loads the
 * logo, creates the commands, shows the login page, and may queue an automatic login. Role-based
 * CanExecute checks are refreshed whenever UserRoles is replaced. Long actions run through
 * StartAction on a background task, and EndAction runs as their continuation.
 */
using EPRDCommon.WPF;
using SolveVex.Helper;
using SolveVex.Models;
using SolveVex.Models.Shared;
using SolveVex.ViewModels.Shared;
using SolveVex.Views.Eprd;
using SolveVex.Views.Shared;
using EprdEditServiceContracts;
using EprdEditServiceContracts.CommandModels;
using Microsoft.Win32;
using Newtonsoft.Json;
using Svg2Xaml;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Resources;
using XClasses.LicenceGen;
using xprocs;


namespace SolveVex.ViewModels {
    /// <summary>
    /// Only one instance exists, because the constructor is private and Instance creates it lazily.
    /// </summary>
    public class MainVM : ViewModelBase {
        #region populated props
        private string _userName = "";
        public string UserName {
            get { return _userName; }
            set {
                _userName = value;
                RaisePropertyChanged("UserName");
            }
        }
        private string _userId = "";
        public string UserId {
            get { return _userId; }
            set {
                _userId = value;
                RaisePropertyChanged("UserId");
            }
        }
        private string _userDisplayName = "";
        public string UserDisplayName {
            get { return _userDisplayName; }
            set {
                _userDisplayName = value;
                RaisePropertyChanged("UserDisplayName");
            }
        }
        /// <summary>
        /// Roles are matched on the dictionary values, not the keys (see IsUserInRole). Only
        /// assigning a new dictionary raises the notifications and refreshes the command states.
        /// Adding to or removing from the current dictionary changes neither.
        /// </summary>
        private Dictionary<string,string> _userRoles= new Dictionary<string, string>();
        public Dictionary<string, string> UserRoles {
            get { return _userRoles; }
            set {
                _userRoles = value;
                RaisePropertyChanged("UserRoles");
                RaisePropertyChanged("AdminVisibility");
                UpdateMenuVisibility();
            }
        }

        /// <summary>
        /// Starts as "?". The setter runs through the dispatcher so that ProgressHelper events
        /// raised on the background action thread can set it. Setting the current value again
        /// raises no notification.
        /// </summary>
        private string _stateInfo = "?";
        public string StateInfo {
            get { return _stateInfo; }
            set {
                Application.Current.Dispatcher.Invoke(() => {
                    if (_stateInfo != value) {
                        _stateInfo = value;
                        RaisePropertyChanged("StateInfo");
                    }
                });
            }
        }

        /// <summary>
        /// Setting this also sets Mouse.OverrideCursor, so the cursor applies to the whole
        /// application and not just one window. Assigning null removes the override.
        /// </summary>
        private Cursor _cursor;
        public Cursor Cursor {
            get { return _cursor; }
            set {
                Application.Current.Dispatcher.Invoke(() => {
                    if (_cursor != value) {
                        _cursor = value;
                        Mouse.OverrideCursor = _cursor;
                        RaisePropertyChanged("Cursor");
                    }
                });
            }
        }

        /// <summary>
        /// Defaults to 1 and is overwritten from the app config by GetScreenParams during
        /// construction.
        /// </summary>
        private double _zoomLevel= 1;
        public double ZoomLevel {
            get { return _zoomLevel; }
            set {
                _zoomLevel = value;
                RaisePropertyChanged("ZoomLevel");
            }
        }

        private bool _fullScreen;
        public bool FullScreen {
            get { return _fullScreen; }
            set {
                _fullScreen = value;
                RaisePropertyChanged("FullScreen");
            }
        }


        private string _inputText = "";
        public string InputText {
            get { return _inputText; }
            set {
                _inputText = value;
                RaisePropertyChanged("InputText");
            }
        }

        private string _outputText = "";
        public string OutputText {
            get { return _outputText; }
            set {
                _outputText = value;
                RaisePropertyChanged("OutputText");
            }
        }

        private int _progress;
        public int Progress {
            get { return _progress; }
            set {
                _progress = value;
                RaisePropertyChanged("Progress");
            }
        }

        /// <summary>
        /// Set to false by StartAction and back to true by EndAction, so bound controls are
        /// disabled while a background action runs.
        /// </summary>
        private bool _cmdsEnabled = true;
        public bool CmdsEnabled {
            get { return _cmdsEnabled; }
            set {
                _cmdsEnabled = value;
                RaisePropertyChanged("CmdsEnabled");
            }
        }

        /// <summary>
        /// False while the login page is shown (at construction and after lock-out). Only
        /// InitDisplayFor("EPRDMAIN") sets it to true.
        /// </summary>
        private bool _menuEnabled = true;
        public bool MenuEnabled {
            get { return _menuEnabled; }
            set {
                _menuEnabled = value;
                RaisePropertyChanged("MenuEnabled");
            }
        }

        public CliModel CliData {
            get;
        } = CliModel.Instance;

        public DrawingImage Logo { get; }

        /// <summary>
        /// Caches the content pages under the keys "EprdData", "Article", "Users" and "Surgeons".
        /// Each page is created on its first show and reused afterwards, so it keeps its state. The
        /// login page is never stored here.
        /// </summary>
        public Dictionary<string, Page> Pages { get; } = new Dictionary<string, Page>();

        private Page _activePage;

        public Page ActivePage {
            get { return _activePage; }
            set {
                // Assigning the page that is already active returns early without a change
                // notification.
                if (_activePage == value) return;
                _activePage = value;
                RaisePropertyChanged("ActivePage");
            }
        }

        /// <summary>
        /// Filled on the first get from MainModel's list. Later gets return that same reference
        /// until GetTypists is called again.
        /// </summary>
        private List<TypistModel> _typists;
        public List<TypistModel> Typists {
            get {
                if (_typists == null) GetTypists();
                return _typists;
            }
        }

        /// <summary>
        /// Filled on the first get by GetSurgeons, which first asks MainModel to update its list.
        /// </summary>
        private List<SurgeonModel> _surgeons;
        public List<SurgeonModel> Surgeons {
            get {
                if (_surgeons == null) GetSurgeons();
                return _surgeons;
            }
        }

        /// <summary>
        /// Any user holding the role "Aufnehmender" gets Collapsed, even alongside other roles. For
        /// example, roles {Admin, Aufnehmender} give Collapsed, and {Admin} gives Visible. The
        /// value is only re-read when UserRoles is replaced.
        /// </summary>
        public Visibility AdminVisibility {
            get {
                if (IsUserInRole("Aufnehmender")) {
                    return Visibility.Collapsed;
                } else {
                    return Visibility.Visible;
                }
            }
        }
        #endregion

        #region method props
        private static MainVM _instance;

        /// <summary>
        /// The first access runs the constructor. That constructor builds WPF pages and may queue
        /// a login, so the first access has to happen on the UI thread.
        /// </summary>
        public static MainVM Instance {
            get {
                // _instance is assigned only after the constructor returns. Code run inside the
                // constructor that reads Instance would therefore start another construction.
                if (_instance == null) _instance = new MainVM();
                return _instance;
            }
        }


        public MainModel Model { get; set; }

        public bool IsUserInRole(string role) {
            // Compares the role values with role case-insensitively under the current culture. For
            // example, "admin" matches "Admin". With an empty dictionary the result is false.
            return UserRoles.Where(x => string.Equals(x.Value, role, StringComparison.CurrentCultureIgnoreCase)).ToArray().Any();
        }

        #endregion

        private MainVM() {
            ProgressHelper ph = ProgressHelper.GetInstance();
            // The handlers pass messages from any action run through ProgressHelper into
            // StateInfo, OutputText and Progress.
            ph.OnStateInfo += OnStateInfo;
            ph.OnMessage += OnMessage;
            ph.OnProgress += OnProgress;

            Model = MainModel.Instance;

            GetScreenParams();

            StreamResourceInfo sr = System.Windows.Application.GetResourceStream(new Uri("pack://application:,,,/Resources/EPRD_Logo.svg", UriKind.RelativeOrAbsolute));
            // If no resource stream comes back, Logo stays null, and the login view models receive
            // null.
            if (sr != null) {
                using (sr.Stream) {
                    Logo = SvgReader.Load(sr.Stream);
                }
            }

            #region create commands
            CmdExit = new RelayCommand(CmdExitExecute);
            CmdLockOut = new RelayCommand(CmdLockOutExecute);
            CmdTest = new RelayCommand(CmdTestExecute);
            CmdShowLastError = new RelayCommand(CmdShowLastErrorExecute);
            // The commands that have a CanExecute depend on the user's roles. UpdateMenuVisibility
            // re-queries them when UserRoles changes.
            CmdShowEprdData = new RelayCommand(CmdShowEprdDataExecute, CmdShowEprdDataCanExecute);
            CmdShowArticles = new RelayCommand(CmdShowArticlesExecute, CmdShowArticlesCanExecute);
            CmdShowUsers = new RelayCommand(CmdShowUsersExecute, CmdShowUsersCanExecute);
            CmdShowSurgeons = new RelayCommand(CmdShowSurgeonsExecute, CmdShowSurgeonsCanExecute);
            CmdReadLicence = new RelayCommand(CmdReadLicenceExecute, CmdReadLicenceCanExecute);
            CmdInfo = new RelayCommand(CmdInfoExecute, CmdInfoCanExecute);
            CmdContact = new RelayCommand(CmdContactExecute, CmdContactCanExecute);
            #endregion create commands


            MenuEnabled = false;
            // A command-line parameter error is stored in MainModel's last-error fields and shown
            // in the status line. It is then marked handled, and construction continues to the
            // login page as usual.
            if (CliModel.Instance.HasParamError) {
                MainModel mdl = MainModel.Instance;
                mdl.LastError = "Fehler bei der Übergabe von Aufrufparametern!";
                mdl.LastErrorDetails = CliModel.Instance.LastError;
                mdl.LastErrorDT = DateTime.Now;
                StateInfo = mdl.LastError;
                CliModel.Instance.IsHandled = true;
            }
            LoginPage loginPage = new LoginPage();
            LoginVM loginVM = new LoginVM(loginPage, this) {
                Logo = Logo
            };

            // A user name from the command line pre-fills the login form.
            if (!string.IsNullOrEmpty(CliData.Benutzer)) {
                loginVM.UserName = CliData.Benutzer;
            }

            loginPage.DataContext = loginVM;

            ActivePage = loginPage;

            // An automatic login is tried only when both user and password came from the command
            // line. A user name alone just pre-fills the login form. It is queued, so it runs after
            // this constructor has stored MainVM.Instance and the main window is shown (the login
            // path reads MainVM.Instance and shows dialogs owned by the main window). A successful
            // login replaces the login page.
            if (!string.IsNullOrEmpty(CliData.Benutzer) && !string.IsNullOrEmpty(CliData.Pwd)) {
                Application.Current.Dispatcher.BeginInvoke(new Action(() => {
                    try {
                        loginVM.DoLogin(CliData.Benutzer, CliData.Pwd);
                    }
                    finally {
                        // The password is cleared even when DoLogin throws.
                        CliData.Pwd = null;
                    }
                }), System.Windows.Threading.DispatcherPriority.Loaded);
            }
        }

        ~MainVM() {
            ProgressHelper ph = ProgressHelper.GetInstance();
            ph.OnStateInfo -= OnStateInfo;
            ph.OnMessage -= OnMessage;
            ph.OnProgress -= OnProgress;
        }

        /// <summary>
        /// supply the base pages structure with the start page
        /// </summary>
        /// <param name="mode"></param>
        public void InitDisplayFor(string mode) {
            // Only "EPRDMAIN" is handled. Any other mode leaves the active page and MenuEnabled
            // unchanged.
            switch (mode) {
                case "EPRDMAIN":
                    CmdShowEprdDataExecute(null);
                    MenuEnabled = true;
                    break;
            }

        }

        /// <summary>
        /// AppSettingsReader.GetValue throws when a key is missing or its value cannot be
        /// converted. Each setting has its own catch, so one bad value does not affect the other.
        /// For example, ZoomLevel "1.5" with no StartFullScreen key gives ZoomLevel 1.5 and
        /// FullScreen false.
        /// </summary>
        public void GetScreenParams() {
            AppSettingsReader rdr = new AppSettingsReader();
            try {
                FullScreen = (bool)(rdr.GetValue("StartFullScreen", typeof(bool)) ?? false);
            }
            catch (Exception) {
                FullScreen = false;
            }

            try {
                ZoomLevel = (double)(rdr.GetValue("ZoomLevel", typeof(double)) ?? 1.0);
            }
            catch (Exception) {
                ZoomLevel = 1;
            }

        }

        public void GetTypists() {
            // Takes MainModel's current list reference without reloading it.
            _typists = MainModel.Instance.Typists;
        }

        public void GetSurgeons() {
            // UpdateSurgeons runs first, so _surgeons gets the freshly updated list.
            MainModel.Instance.UpdateSurgeons();
            _surgeons = MainModel.Instance.Surgeons;
        }

        /// <summary>
        /// Sends a SEARCH_PRODUCT command with the serialized search model to the edit service. On
        /// a non-zero status it reports the error and returns null. There are four outcomes:
        /// several products go to a selection dialog; exactly one product returns the service
        /// result unchanged; no products return a new result carrying the reference, lot and serial
        /// number; an empty reply returns only RefNumber = searchText.
        /// </summary>
        public ProductSearchResModel SearchProduct(string searchText, bool onlyExternal = false) {
            ProductSearchResModel searchResult = new ProductSearchResModel {
                RefNumber = searchText
            };

            SearchProductModel searchProduct = new SearchProductModel {
                SearchText = searchText,
                OnlyExternal = onlyExternal
            };
            JsonResult jr = EprdEditServiceHelper.ExecuteCommand(new JsonCommand("SEARCH_PRODUCT", 1) {
                Param = JsonConvert.SerializeObject(searchProduct)
            });
            if (jr.Status != 0) {
                string errorMsg = "Bei der Suche ist ein Fehler aufgetreten.\r\n";
                MainModel.Instance.HandleError(errorMsg, new Exception(jr.Message, new Exception(jr.Details)));
                return null;
            }

            if (!string.IsNullOrEmpty(jr.Param)) {
                ProductSearchResModel sr = JsonConvert.DeserializeObject<ProductSearchResModel>(jr.Param);

                // A non-empty reference from the service replaces the raw search text. This only
                // reaches the caller in the no-product case, because the other cases return sr
                // itself.
                if (!string.IsNullOrEmpty(sr.RefNumber)) {
                    searchResult.RefNumber = sr.RefNumber;
                }

                if (sr.Products.Count() > 1) {
                    DialogProductSelVM vm = new DialogProductSelVM {
                        Title = Properties.Resources.Caption_ProductSelection,
                        Products = sr.Products
                    };
                    DialogProductSel dlgProductSel = new DialogProductSel {
                        Owner = Application.Current.MainWindow,
                        DataContext = vm
                    };
                    // With OK, Products is reduced to the selected row. With cancel or close,
                    // Products is emptied, so the caller gets a result without any product.
                    bool? dlgRes = dlgProductSel.ShowDialog();
                    if (dlgRes == true) {
                        ProductModel pm = vm.SelectedRow;
                        sr.Products.Clear();
                        sr.Products.Add(pm);
                        return sr;
                    }

                    sr.Products.Clear();
                    return sr;

                } else if (sr.Products.Count() == 1) {
                    return sr;
                } else {
                    // With no product found, the lot and serial number taken from the service
                    // reply are carried over into the result.
                    searchResult.Lot = sr.Lot;
                    searchResult.SerialNumber = sr.SerialNumber;

                }
            }

            return searchResult;
        }

        /// <summary>
        /// Prüft die internen Artikeldaten aufs Vorhandensein des RefNr = idents u. des producerCode, falls mitgegeben.<br/>
        /// </summary>
        /// <param name="idents"></param>
        /// <param name="producerCode"></param>
        public bool? InternalProductExists(ObservableCollection<string> idents, string producerCode) {
            // Returns null on a service error, after tracing it and showing an error dialog.
            // Returns the boolean from the reply when there is one, and false when the reply Param
            // is empty.
            SearchIntProductModel sip = new SearchIntProductModel();
            foreach (string ident in idents) {
                sip.Idents.Add(ident);
            }
            sip.ProducerCode = producerCode;

            // All idents and the optional producerCode are sent in one INTERNAL_PRODUCT_EXISTS
            // command.
            JsonResult jsonResult = EprdEditServiceHelper.ExecuteCommand(new JsonCommand("INTERNAL_PRODUCT_EXISTS", 1) {
                Param = JsonConvert.SerializeObject(sip)
            });
            if (jsonResult.Status != 0) {
                string errorMsg = "Bei der Suche lokal gespeicherter Produkte ist ein Fehler aufgetreten.\r\n";
                Trace.WriteLine(AppFunctions.GetTraceMessage("ERROR", errorMsg + jsonResult.Message + "\r\n" + jsonResult.Details));
                DialogMessage errorDialog = new DialogMessage(Application.Current.MainWindow, jsonResult.Message, "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
                errorDialog.ShowDialog();
                return null;
            }

            if (!string.IsNullOrEmpty(jsonResult.Param)) {
                return JsonConvert.DeserializeObject<bool>(jsonResult.Param);
            }

            return false;
        }

        /// <summary>
        /// The null-conditional casts skip any command that is not a RelayCommand. CmdShowEprdData
        /// is left out because its CanExecute always returns true.
        /// </summary>
        private void UpdateMenuVisibility() {
            (CmdShowArticles as RelayCommand)?.RaiseCanExecuteChanged();
            (CmdShowUsers as RelayCommand)?.RaiseCanExecuteChanged();
            (CmdShowSurgeons as RelayCommand)?.RaiseCanExecuteChanged();
            (CmdReadLicence as RelayCommand)?.RaiseCanExecuteChanged();
            (CmdInfo as RelayCommand)?.RaiseCanExecuteChanged();
            (CmdContact as RelayCommand)?.RaiseCanExecuteChanged();
        }

        #region button commands
        public ICommand CmdExit { get; }
        public void CmdExitExecute(object sender) {
            // Closes the main window if there is one. With no main window this does nothing.
            Application.Current.MainWindow?.Close();
        }


        public ICommand CmdTest { get; }
        public void CmdTestExecute(object sender) {
            // Runs Model.TestAction on a background task, with no parameter, through the
            // StartAction/EndAction pair.
            StartAction("Test 1", Model.TestAction, null);
        }

        public ICommand CmdShowLastError { get; }
        public void CmdShowLastErrorExecute(object sender) {
            MainModel.Instance.ShowLastError();
        }

        public ICommand CmdLockOut { get; }
        /// <summary>
        /// Each lock-out builds a new login page and LoginVM. The cached pages in Pages and the
        /// current UserRoles are not cleared here.
        /// </summary>
        public void CmdLockOutExecute(Object sender) {
            MenuEnabled = false;

            LoginPage loginPage = new LoginPage();
            LoginVM loginVM = new LoginVM(loginPage, this) {
                Logo = Logo
            };
            loginPage.DataContext = loginVM;

            ActivePage = loginPage;
        }


        public ICommand CmdShowEprdData { get; }

        public void CmdShowEprdDataExecute(Object source) {
            // The exact, case-sensitive key is looked up by filtering. Pages.Add is only reached
            // when the key is absent, so it cannot hit a duplicate key.
            KeyValuePair<string, Page>[] list = Pages.Where(x => x.Key == "EprdData").ToArray();
            Page pg;
            if (!list.Any()) {
                EprdMainVM vm = new EprdMainVM();
                // EprdMainPage takes its view model through the constructor, while the other pages
                // get it through DataContext.
                pg = new EprdMainPage(vm);
                Pages.Add("EprdData", pg);
            } else {
                pg = list.First().Value;
            }

            ActivePage = pg;
        }

        public bool CmdShowEprdDataCanExecute(Object source) {
            return true;
        }


        public ICommand CmdShowArticles { get; }

        public void CmdShowArticlesExecute(object source) {
            KeyValuePair<string, Page>[] list = Pages.Where(x => x.Key == "Article").ToArray();
            Page pg;
            if (!list.Any()) {
                ArticlesMainVM vm = new ArticlesMainVM();
                pg = new ArticlesMainPage {
                    DataContext = vm
                };
                Pages.Add("Article", pg);
            } else {
                pg = list.First().Value;
            }

            ActivePage = pg;
        }

        /// <summary>
        /// Uses the same rule as AdminVisibility: any user with the role "Aufnehmender" cannot open
        /// the articles.
        /// </summary>
        public bool CmdShowArticlesCanExecute(Object source) {
            if (IsUserInRole("Aufnehmender")) {
                return false;
            } else {
                return true;
            }
        }

        public ICommand CmdShowUsers { get; }

        public void CmdShowUsersExecute(Object source) {
            KeyValuePair<string, Page>[] list = Pages.Where(x => x.Key == "Users").ToArray();
            Page pg;
            if (!list.Any()) {
                UsersMainVM vm = new UsersMainVM();
                pg = new UsersMainPage() {
                    DataContext = vm
                };
                Pages.Add("Users", pg);
            } else {
                pg = list.First().Value;
            }

            ActivePage = pg;
        }


        /// <summary>
        /// Only users with the role "Admin" can open the user page.
        /// </summary>
        public bool CmdShowUsersCanExecute(Object source) {
            if (IsUserInRole("Admin")) {
                return true;
            }
            return false;
        }

        public ICommand CmdShowSurgeons { get; }

        public void CmdShowSurgeonsExecute(Object source) {
            KeyValuePair<string, Page>[] list = Pages.Where(x => x.Key == "Surgeons").ToArray();
            Page pg;
            if (!list.Any()) {
                SurgeonsMainVM vm = new SurgeonsMainVM();
                pg = new SurgeonsMainPage() {
                    DataContext = vm
                };
                Pages.Add("Surgeons", pg);
            } else {
                pg = list.First().Value;
            }

            ActivePage = pg;
        }


        /// <summary>
        /// Users with the role "Admin" or "Arzt" can open the surgeon page.
        /// </summary>
        public bool CmdShowSurgeonsCanExecute(Object source) {
            if (IsUserInRole("Admin") || IsUserInRole("Arzt")) {
                return true;
            }
            return false;
        }

        public ICommand CmdReadLicence { get; }

        /// <summary>
        /// Only users with the role "Admin" can import a licence file.
        /// </summary>
        public bool CmdReadLicenceCanExecute(object source) {
            if (IsUserInRole("Admin")) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Imports a licence. The chosen file is loaded and decoded, and it must have mandanten_typ
        /// "K". The stored mandant record is then read, its fields are overwritten from the
        /// licence, and the record is either created or updated. Cancelling the file dialog does
        /// nothing. Each failing step reports through HandleError and stops.
        /// </summary>
        public void CmdReadLicenceExecute(object source) {
            OpenFileDialog ofd = new OpenFileDialog {
                Filter = @"Eprd Lizenzdatei (*.eprdlic)|*.eprdlic"
            };
            bool? result = ofd.ShowDialog();
            if (result == true) {
                XLicenceGen xl = new XLicenceGen("");
                xl.LoadEncodedFromFile(ofd.FileName);
                xl.DecodeDoc();
                if (xl.GetLicenceAttribute("mandanten_typ") != "K") {
                    DialogMessage.Show("Die Lizenzdatei ist keine Klinik-Lizenz.", Properties.Resources.Caption_Attention, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }

                // The mandant is read before the licence fields are written, so any stored Id is
                // known and decides between Create and Update.
                MandantModelClient mcl = new MandantModelClient();
                int updateResult = mcl.Read();
                if (updateResult < 0) {
                    MainModel.Instance.HandleError("Fehler beim Lesen des Mandanten.", new Exception(mcl.LastErrorMessage, new Exception(mcl.LastErrorMessageDetails)));
                    return;
                }

                mcl.MandantNr   = xl.GetLicenceAttribute("mandantennr");
                mcl.MandantName = xl.GetLicenceAttribute("mandanten_bez");
                mcl.LicenceKey  = xl.GetLicenceAttribute("lizenzkey");
                mcl.IkNr        = xl.GetLicenceAttribute("iknrkh");
                // Convert.ToInt32 gives 0 for a null attribute and throws for text that is not a
                // number.
                mcl.BsNr        = Convert.ToInt32(xl.GetLicenceAttribute("bsnr"));
                mcl.Standort    = xl.GetLicenceAttribute("standort");

                // An empty Id means no mandant record is stored yet. A new GUID is assigned and
                // the record is created. Otherwise the existing record is updated.
                if (string.IsNullOrEmpty(mcl.Id)) {
                    mcl.Id  = Guid.NewGuid().ToString();
                    updateResult = mcl.Create();
                    if (updateResult < 0) {
                        MainModel.Instance.HandleError("Fehler beim Anlegen des Mandanten.", new Exception(mcl.LastErrorMessage, new Exception(mcl.LastErrorMessageDetails)));
                        return;
                    }
                } else {
                    updateResult = mcl.Update();
                    if (updateResult < 0) {
                        MainModel.Instance.HandleError("Fehler beim Aktualisieren des Mandanten.", new Exception(mcl.LastErrorMessage, new Exception(mcl.LastErrorMessageDetails)));
                        return;
                    }
                }

            }
        }

        public ICommand CmdInfo { get; }

        public bool CmdInfoCanExecute(object source) {
            return true;
        }

        public void CmdInfoExecute(object source) {
            MandantModelClient mcl = new MandantModelClient();
            // A failed read is reported and no dialog is shown.
            int readResult = mcl.Read();
            if (readResult < 0) {
                MainModel.Instance.HandleError("Fehler beim Lesen der Mandanten-Daten.", new Exception(mcl.LastErrorMessage, new Exception(mcl.LastErrorMessageDetails)));
                return;
            }

            // The dialog shows the version of the running assembly.
            mcl.EprdEditVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            if (!IsUserInRole("Admin")) {
                // For non-admins the key is masked only in this in-memory copy for display.
                // Nothing is written back.
                mcl.LicenceKey = "*******";
            }
            DialogInfoVM vm = new DialogInfoVM() {
                MandantModel = mcl
            };
            DialogInfo dlgInfo  = new DialogInfo {
                Title = @"Lizenz Informationen",
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Owner = Application.Current.MainWindow,
                DataContext = vm
            };

            dlgInfo.ShowDialog();
        }


        public ICommand CmdContact { get; }

        public bool CmdContactCanExecute(object source) {
            return true;
        }

        public void CmdContactExecute(object source) {
            // The contact dialog binds directly to this MainVM.
            DialogContact dlgContact = new DialogContact {
                Title = @"Kontakt Informationen",
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Owner = Application.Current.MainWindow,
                DataContext = this
            };
            dlgContact.ShowDialog();
        }

        #endregion


        #region action handling
        /// <summary>
        /// Must be called on the UI thread, because it sets the main window's cursor. It clears the
        /// log file name, writes a header and the start time through ProgressHelper, restarts the
        /// stopwatch, and disables the commands. It then runs action(paramObj) on a thread-pool
        /// task.
        /// </summary>
        public void StartAction(string titel, Action<object> action, object paramObj) {
            ProgressHelper ph = ProgressHelper.GetInstance();
            ph.LogFileName = "";
            if (Application.Current.MainWindow != null) Application.Current.MainWindow.Cursor = Cursors.Wait;
            ph.SetMessage("--- " + titel + " ---");
            ph.SetMessage($"Request gestartet am {DateTime.Now}");
            ph.SetStateInfo("Running...");
            ph.StopWatch.Restart();

            CmdsEnabled = false;
            Task task = new Task(action, paramObj);
            // The continuation is attached before Start. With default options EndAction runs
            // whether the task succeeds, faults or is cancelled.
            task.ContinueWith(EndAction);
            task.Start();
        }

        /// <summary>
        /// Runs on a thread-pool thread as the task's continuation. It stops the stopwatch, writes
        /// the end time and elapsed time, clears the state and progress, and re-enables the
        /// commands.
        /// </summary>
        public void EndAction(Task priorTask) {
            ProgressHelper ph = ProgressHelper.GetInstance();
            ph.StopWatch.Stop();
            ph.SetMessage($"Request beendet am {DateTime.Now}\r\nBenötigte Zeit: {ph.StopWatch.Elapsed}");
            ph.SetMessage("---");
            ph.SetStateInfo("");
            ph.SetProgress(0);

            CmdsEnabled = true;
            // The window cursor belongs to the UI thread, so it is reset through the dispatcher.
            Application.Current.Dispatcher.Invoke(() => {
                if (Application.Current.MainWindow != null) Application.Current.MainWindow.Cursor = Cursors.Arrow;
            });
            // An exception of the action is reported, not lost with the task.
            if (priorTask.IsFaulted) {
                Model.HandleError("Fehler bei der Ausführung der Aktion.", priorTask.Exception);
            }
        }

        private void OnStateInfo(string stateInfo) {
            StateInfo = stateInfo;
        }

        /// <summary>
        /// Appends each message on its own line. For example, after "a" and then "b", OutputText is
        /// "a\r\nb", with no leading line break before the first message.
        /// </summary>
        private void OnMessage(string message) {
            if (!string.IsNullOrEmpty(OutputText)) {
                OutputText += "\r\n";
            }

            OutputText += message;
        }

        private void OnProgress(int percentage) {
            Progress = percentage;
        }


        #endregion action handling

        #region validation

        /// <summary>
        /// MainVM has no validation rules. Both hooks return null for every object and property.
        /// </summary>
        public override string OnValidateObject() {
            return null;
        }

        public override string OnValidateProperty(string propertyName) {
            return null;
        }
        #endregion
    }
}
