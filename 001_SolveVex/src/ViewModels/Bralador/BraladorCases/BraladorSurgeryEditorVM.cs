/*
 * Holds the editing state of one surgery entry for a WPF form: joint, side, date, surgeon, surgery
 * type, the type-dependent answers and the list of implant articles. The form narrows choices step
 * by step. Choosing a joint clears the surgery type and its dependent answers and shows the type
 * choice. Choosing a type then loads the joint-specific prior-operation or revision-reason code
 * lists into KeyCodesSelection objects and switches their visibility. Articles are added by
 * scanning a product code, and edited or removed through commands that open modal dialogs;
 * positions stay numbered from 1. OnValidateObject checks the required answers in a fixed order,
 * then the joint against article types, and returns the first message that applies.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Collections.ObjectModel;
using System.Windows.Controls;

using EPRDCommon.WPF.Helper;
using SolveVex.Models;
using SolveVex.Models.Bralador;
using SolveVex.ViewModels.Shared;
using SolveVex.ViewModels.Bralador.EprdCases;
using SolveVex.Models.Shared;
using System.Runtime.CompilerServices;
using SolveVex.Views.Eprd.EprdCases;
using SolveVex.Views.Shared;
using System.ServiceModel;
using EPRDCommon.WPF;
using EprdEditServiceContracts.CommandModels;

namespace SolveVex.ViewModels.Bralador.BraladorCases
{
    /// <summary>
    /// View model for one surgery of a case; setting Active to true raises OnActivate so an owner
    /// can react to this editor becoming the current one.
    /// </summary>
    public class BraladorSurgeryEditorVM : ViewModelBase

    {
        /// <summary>
        /// Beim initialen Anlegen von Operationen soll gescannt werden können.
        /// Ansonsten wird das Scanninput-Feld von der VisualBasic(!)-Überwachung ausgeschlossen (wegen Beep-Problem bei Umlauten)
        /// </summary>
        public bool InsertMode { get; set; } = true;

        /// <summary>
        /// Stays collapsed until a joint code "1", "2" or "3" is set, so the surgery type cannot be
        /// chosen before the joint.
        /// </summary>
        private Visibility _surgeryTypeVisibility = Visibility.Collapsed;

        /// <summary>
        /// Option lists bound by the form; the surgery type, ASA and intervention lists are filled
        /// once in the constructor, the surgeon list by InitSurgeonsSel.
        /// </summary>
        private KeyCodesSelection _surgeryTypeSel = new KeyCodesSelection();
        private KeyCodesSelection _surgeonSel = new KeyCodesSelection();
        /// <summary>
        /// Filled per joint by InitPreOPSel when surgery type "1" is chosen; its panel is shown
        /// only for joints "1" and "2".
        /// </summary>
        private KeyCodesSelection _preOPSel = new KeyCodesSelection();
        private Visibility _preOPVisibility = Visibility.Collapsed;

        /// <summary>
        /// Filled per joint by InitReOPReasonSel when surgery type "4" is chosen, together with the
        /// two-stage change list.
        /// </summary>
        private KeyCodesSelection _reOPReasonSel = new KeyCodesSelection();
        private Visibility _reOPReasonVisibility = Visibility.Collapsed;

        private KeyCodesSelection _twiceTimeChangeSel = new KeyCodesSelection();

        private KeyCodesSelection _asaCodeSel = new KeyCodesSelection();

        private bool _isReadOnly = false;

        private KeyCodesSelection _qualImpInterventionCodeSel = new KeyCodesSelection();
        /// <summary>
        /// Setting the flag pushes it to every article currently in Articles. While it is set, the
        /// delete, edit and scan commands return at once, so no article can be added in read-only
        /// mode.
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                return _isReadOnly;
            }
            set
            {
                _isReadOnly = value;
                foreach (var article in Articles)
                {
                    article.IsReadOnly = _isReadOnly;
                }

                RaisePropertyChanged(nameof(IsReadOnly));
            }
        }

        /// <summary>
        /// Negated IsReadOnly for bindings that need the inverse; it is computed on each read and
        /// has no field of its own.
        /// </summary>
        public bool IsNotReadOnly
        {
            get
            {
                return !IsReadOnly;
            }
        }

        private string _id;
        public string Id
        {
            get
            {
                return _id;
            }

            set
            {
                if (value == _id)
                {
                    return;
                }
                _id = value;
                RaisePropertyChanged(nameof(Id));
            }
        }

        private string _header;
        public string Header
        {
            get
            {
                return _header;
            }

            set
            {
                if (value == _header)
                {
                    return;
                }
                _header = value;
                RaisePropertyChanged(nameof(Header));
            }
        }

        private int _number;
        public int Number
        {
            get
            {
                return _number;
            }

            set
            {
                if (value == _number)
                {
                    return;
                }
                _number = value;
                RaisePropertyChanged(nameof(Number));
            }
        }

        private string _joint;
        /// <summary>
        /// Joint codes "1", "2" and "3" are what Hip, Knee and TotFem compare against. Any real
        /// change resets the surgery type and all dependent answers, so the user has to choose them
        /// again. For example, switching from "1" to "2" while type "4" is set clears SurgeryType,
        /// PreOP, ReOPReason and TwiceTimeChange. Setting the same value returns early and keeps
        /// them.
        /// </summary>
        public string Joint
        {
            get
            {
                return _joint;
            }

            set
            {
                if (value == _joint)
                {
                    return;
                }
                _joint = value;

                // Änderung 27.05.2022
                // Die Selektion der Gelenkart (Knie, Hüfte, TFI) wurde im Formular geändert. 
                // Jetzt wird die Art des Operation in mehreren Schritten eingegrenzt:
                //   1) Der Benutzer muss explizit das Gelenk wählen. 
                //   2) Erst danach werden die Operationsarten angezeigt (Primär, Refix, Wechsel 1-zeitig, Wechsel 2-zeitig)
                //   3) Erst danach wird explizit der Voroperationsreiter angezeigt bzw. wird der Operationsgrund (bei Wechselarten) angezeigt
                switch (_joint)
                {
                    // Each known joint first collapses both dependent panels through InitOPTypeSel
                    // and then shows the surgery type choice.
                    case "1":                        
                        InitOPTypeSel(0);
                        SurgeryTypeVisibility = Visibility.Visible;
                        break;
                    case "2":                        
                        InitOPTypeSel(1);
                        SurgeryTypeVisibility = Visibility.Visible;
                        break;
                    case "3":                        
                        InitOPTypeSel(2);
                        SurgeryTypeVisibility = Visibility.Visible;
                        break;
                    // Any other value, including null, leaves all three panel visibilities as they
                    // were.
                    default:
                        break;
                }

                // Clearing SurgeryType runs its setter, which already nulls the three dependent
                // answers. Because null skips that setter's switch, no code list is reloaded here.
                SurgeryType = null;
                PreOP = null;
                ReOPReason = null;
                TwiceTimeChange = null;
            }
        }

        /// <summary>
        /// Radio-button style flag. Setting true goes through the Joint setter with all its resets,
        /// while setting false leaves Joint unchanged. Notifications are raised for all three joint
        /// flags so the whole group refreshes.
        /// </summary>
        public bool Hip
        {
            get
            {
                return Joint == "1";
            }
            set
            {
                if (value)
                {
                    Joint = "1";
                }
                RaisePropertyChanged(nameof(Hip));
                RaisePropertyChanged(nameof(Knee));
                RaisePropertyChanged(nameof(TotFem));
            }
        }
        public bool Knee
        {
            get
            {
                return Joint == "2";
            }
            set
            {
                if (value)
                {
                    Joint = "2";
                }
                RaisePropertyChanged(nameof(Knee));
                RaisePropertyChanged(nameof(Hip));
                RaisePropertyChanged(nameof(TotFem));
            }
        }

        public bool TotFem
        {
            get
            {
                return Joint == "3";
            }
            set
            {
                if (value)
                {
                    Joint = "3";
                }
                RaisePropertyChanged(nameof(TotFem));
                RaisePropertyChanged(nameof(Hip));
                RaisePropertyChanged(nameof(Knee));
            }
        }


        /// <summary>
        /// Plain auto-property without its own change notification; "1" is read as left and "2" as
        /// right by SideLeft and SideRight, which raise the notifications themselves.
        /// </summary>
        public string Side { get; set; }

        /// <summary>
        /// Setting true stores "1", and setting false keeps the current side. Both flags are
        /// announced so the opposite button updates.
        /// </summary>
        public bool SideLeft
        {
            get => Side == "1";
            set
            {
                if (value)
                {
                    Side = "1";
                }
                RaisePropertyChanged(nameof(SideLeft));
                RaisePropertyChanged(nameof(SideRight));
            }
        }

        public bool SideRight
        {
            get => Side == "2";
            set
            {
                if (value)
                {
                    Side = "2";
                }
                RaisePropertyChanged(nameof(SideRight));
                RaisePropertyChanged(nameof(SideLeft));
            }
        }

        private string _surgeryDate;
        /// <summary>
        /// The attribute only requires a value; OnValidateProperty also rejects strings that are
        /// not valid dates.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Properties.Resources), ErrorMessageResourceName = nameof(Properties.Resources.ErrMsg_Required))]
        public string SurgeryDate
        {
            get
            {
                return _surgeryDate;
            }

            set
            {
                if (value == _surgeryDate)
                {
                    return;
                }
                _surgeryDate = value;
                RaisePropertyChanged(nameof(SurgeryDate));
            }
        }

        private string _surgeryType;
        /// <summary>
        /// Type "1" loads the prior-operation list and type "4" loads the revision lists for the
        /// current joint.
        /// </summary>
        public string SurgeryType
        {
            get
            {
                return _surgeryType;
            }

            set
            {
                if (value == _surgeryType)
                {
                    return;
                }
                _surgeryType = value;
                RaisePropertyChanged(nameof(SurgeryType));
                // A null or empty type skips the switch and leaves panel visibility unchanged;
                // this is the path taken when the Joint setter clears the type.
                if (!String.IsNullOrEmpty(_surgeryType))
                {
                    // Type "1" opens the prior-operation list and type "4" opens the revision
                    // reason list. Any other type collapses both.
                    switch (_surgeryType)
                    {
                        case "1":
                            InitPreOPSel();
                            break;
                        case "4":
                            InitReOPReasonSel();
                            break;
                        default:
                            PreOPVisibility = Visibility.Collapsed;
                            ReOPReasonVisibility = Visibility.Collapsed;
                            break;
                    }
                }

                // Dependent answers are reset after every type change, even when InitPreOPSel or
                // InitReOPReasonSel has already cleared some of them.
                PreOP = null;
                ReOPReason = null;
                TwiceTimeChange = null;
                
            }
        }

        public Visibility SurgeryTypeVisibility
        {
            get
            {
                return _surgeryTypeVisibility;
            }
            set
            {
                if (value == _surgeryTypeVisibility)
                {
                    return;
                }
                _surgeryTypeVisibility = value;
                RaisePropertyChanged(nameof(SurgeryTypeVisibility));
            }
        }

        public KeyCodesSelection SurgeryTypeSel
        {
            get
            {
                return _surgeryTypeSel;
            }

            set
            {
                if (value == _surgeryTypeSel)
                {
                    return;
                }
                _surgeryTypeSel = value;
                RaisePropertyChanged(nameof(SurgeryTypeSel));
            }
        }



        /// <summary>
        /// The result is built as "Title Name, Firstname", then outer spaces and commas are
        /// trimmed. With all parts null, " , " trims to "," and then to "". With only a name N, "
        /// N, " becomes "N," and then "N".
        /// </summary>
        public string SurgeonDisplay
        {
            get
            {
                return (SurgeonTitle + " " + SurgeonName + ", " + SurgeonFirstname).Trim().Trim(new char[] { ',' });
            }
        }

        private string _surgeon;
        /// <summary>
        /// The value must equal the Id of an entry in MainVM.Instance.Surgeons, because First
        /// throws when nothing matches, null included. Title and names are copied from that entry,
        /// and SurgeonDisplay is then announced.
        /// </summary>
        public string Surgeon
        {
            get
            {
                return _surgeon;
            }

            set
            {
                if (value == _surgeon)
                {
                    return;
                }
                _surgeon = value;
                // Looked up after storing the id, so if First throws, _surgeon already holds the
                // new value but the name fields keep the old surgeon.
                var surgeon = MainVM.Instance.Surgeons.First(x => x.Id == _surgeon);
                SurgeonTitle = surgeon.Title;
                SurgeonFirstname = surgeon.Firstname;
                SurgeonName = surgeon.Name;
                RaisePropertyChanged(nameof(SurgeonDisplay));
                RaisePropertyChanged(nameof(Surgeon));
            }
        }

        public KeyCodesSelection SurgeonSel
        {
            get
            {
                return _surgeonSel;
            }

            set
            {
                if (value == _surgeonSel)
                {
                    return;
                }
                _surgeonSel = value;
                RaisePropertyChanged(nameof(SurgeonSel));
            }
        }



        private string _preOP;
        public string PreOP
        {
            get
            {
                return _preOP;
            }

            set
            {
                if (value == _preOP)
                {
                    return;
                }
                _preOP = value;
                RaisePropertyChanged(nameof(PreOP));
            }
        }

        public KeyCodesSelection PreOPSel
        {
            get
            {
                return _preOPSel;
            }

            set
            {
                if (value == _preOPSel)
                {
                    return;
                }
                _preOPSel = value;
                RaisePropertyChanged(nameof(PreOPSel));
            }
        }


        public Visibility PreOPVisibility
        {
            get
            {
                return _preOPVisibility;
            }
            set
            {
                if (value == _preOPVisibility)
                {
                    return;
                }
                _preOPVisibility = value;
                RaisePropertyChanged(nameof(PreOPVisibility));
            }
        }


       

        private string _reOPReason;
        public string ReOPReason
        {
            get
            {
                return _reOPReason;
            }

            set
            {
                if (value == _reOPReason)
                {
                    return;
                }
                _reOPReason = value;
                RaisePropertyChanged(nameof(ReOPReason));
            }
        }

        public KeyCodesSelection ReOPReasonSel
        {
            get
            {
                return _reOPReasonSel;
            }

            set
            {
                if (value == _reOPReasonSel)
                {
                    return;
                }
                _reOPReasonSel = value;
                RaisePropertyChanged(nameof(ReOPReasonSel));
            }
        }


        public Visibility ReOPReasonVisibility
        {
            get
            {
                return _reOPReasonVisibility;
            }
            set
            {
                if (value == _reOPReasonVisibility)
                {
                    return;
                }
                _reOPReasonVisibility = value;
                RaisePropertyChanged(nameof(ReOPReasonVisibility));
            }
        }







        private string _twiceTimeChange;
        public string TwiceTimeChange
        {
            get
            {
                return _twiceTimeChange;
            }

            set
            {
                if (value == _twiceTimeChange)
                {
                    return;
                }
                _twiceTimeChange = value;
                RaisePropertyChanged(nameof(TwiceTimeChange));
            }
        }


        private string _surgeonTitle;
        /// <summary>
        /// Zwischenspeicher wenn neuer Operateur erfasst wird (erst bei Speicherung übertragen)
        /// </summary>
        public string SurgeonTitle
        {
            get
            {
                return _surgeonTitle;
            }

            set
            {
                if (value == _surgeonTitle)
                {
                    return;
                }
                _surgeonTitle = value;
                RaisePropertyChanged(nameof(SurgeonTitle));
            }
        }

        private string _surgeonFirstname;
        /// <summary>
        /// Zwischenspeicher wenn neuer Operateur erfasst wird (erst bei Speicherung übertragen)
        /// </summary>
        public string SurgeonFirstname
        {
            get
            {
                return _surgeonFirstname;
            }

            set
            {
                if (value == _surgeonFirstname)
                {
                    return;
                }
                _surgeonFirstname = value;
                RaisePropertyChanged(nameof(SurgeonFirstname));
            }
        }
        private string _surgeonName;
        /// <summary>
        /// Zwischenspeicher wenn neuer Operateur erfasst wird (erst bei Speicherung übertragen)
        /// </summary>
        public string SurgeonName
        {
            get
            {
                return _surgeonName;
            }

            set
            {
                if (value == _surgeonName)
                {
                    return;
                }
                _surgeonName = value;
                RaisePropertyChanged(nameof(SurgeonName));
            }
        }

        public KeyCodesSelection TwiceTimeChangeSel
        {
            get
            {
                return _twiceTimeChangeSel;
            }

            set
            {
                if (value == _twiceTimeChangeSel)
                {
                    return;
                }
                _twiceTimeChangeSel = value;
                RaisePropertyChanged(nameof(TwiceTimeChangeSel));
            }
        }


        private string _asaCode;
        public string AsaCode
        {
            get
            {
                return _asaCode;
            }

            set
            {
                if (value == _asaCode)
                {
                    return;
                }
                _asaCode = value;
                RaisePropertyChanged(nameof(AsaCode));
            }
        }

        public KeyCodesSelection AsaCodeSel
        {
            get
            {
                return _asaCodeSel;
            }

            set
            {
                if (value == _asaCodeSel)
                {
                    return;
                }
                _asaCodeSel = value;
                RaisePropertyChanged(nameof(AsaCodeSel));
            }
        }

        private string _qualImpInterventionCode;
        public string QualImpInterventionCode
        {
            get
            {
                return _qualImpInterventionCode;
            }

            set
            {
                if (value == _qualImpInterventionCode)
                {
                    return;
                }
                _qualImpInterventionCode = value;
                RaisePropertyChanged(nameof(QualImpInterventionCode));
            }
        }

        public KeyCodesSelection QualImpInterventionCodeSel
        {
            get
            {
                return _qualImpInterventionCodeSel;
            }

            set
            {
                if (value == _qualImpInterventionCodeSel)
                {
                    return;
                }
                _qualImpInterventionCodeSel = value;
                RaisePropertyChanged(nameof(QualImpInterventionCodeSel));
            }
        }


        private string _endoCertInterventionCode;
        public string EndoCertInterventionCode
        {
            get
            {
                return _endoCertInterventionCode;
            }

            set
            {
                if (value == _endoCertInterventionCode)
                {
                    return;
                }
                _endoCertInterventionCode = value;
                RaisePropertyChanged(nameof(EndoCertInterventionCode));
            }
        }

        /// <summary>
        /// "J" is read as yes and "N" as no. Setting true writes the backing field directly, and
        /// setting false leaves the code unchanged. OnValidateObject requires one of the two codes
        /// to be set.
        /// </summary>
        public bool EndoCertIntY
        {
            get => _endoCertInterventionCode == "J";
            set
            {
                if (value)
                {
                    _endoCertInterventionCode = "J";
                }
                RaisePropertyChanged(nameof(EndoCertIntY));
            }
        }
        public bool EndoCertIntN
        {
            get => _endoCertInterventionCode == "N";
            set
            {
                if (value)
                {
                    _endoCertInterventionCode = "N";
                }
                RaisePropertyChanged(nameof(EndoCertIntN));
            }
        }

        #region Implants

        /// <summary>
        /// Text from the scanner or keyboard. Scanning needs at least three characters after
        /// trimming, and the text is cleared once a scanned article has been added.
        /// </summary>
        private string _quickScan = "";
        public string QuickScan
        {
            get
            {
                return _quickScan;
            }

            set
            {
                if (value == _quickScan)
                {
                    return;
                }
                _quickScan = value;
                RaisePropertyChanged(nameof(QuickScan));
            }
        }

        /// <summary>
        /// Articles carry a 1-based PositionNr that follows list order: scanning appends Count + 1
        /// and deletion renumbers the rest.
        /// </summary>
        private ObservableCollection<EprdSurgeryArticleVM> _articles = new ObservableCollection<EprdSurgeryArticleVM>();
        public ObservableCollection<EprdSurgeryArticleVM> Articles
        {
            get
            {
                return _articles;
            }

            set
            {
                if (value == _articles)
                {
                    return;
                }
                _articles = value;
                RaisePropertyChanged(nameof(Articles));
            }
        }

        #endregion Implants

        #region Behavior
        /// <summary>
        /// Raised only when Active changes from false to true; setting true again or setting false
        /// raises nothing.
        /// </summary>
        public event Action<BraladorSurgeryEditorVM> OnActivate;

        private bool _active;
        public bool Active
        {
            get
            {
                return _active;
            }

            set
            {
                if (value == _active)
                {
                    return;
                }
                _active = value;
                RaisePropertyChanged(nameof(Active));

                if (_active == true)
                {
                    OnActivate?.Invoke(this);
                }
            }
        }
        #endregion Behavior

        /// <summary>
        /// The constructor fills the surgeon list and the surgery type, ASA and intervention code
        /// lists. The prior-operation, revision-reason and two-stage lists are loaded only once a
        /// surgery type is chosen. It needs MainVM.Instance and MainModel.Instance to be available.
        /// </summary>
        public BraladorSurgeryEditorVM() : base()
        {
            InitSurgeonsSel();
            MainModel.Instance.GetKeyCodes("EingriffArt", SurgeryTypeSel);
            MainModel.Instance.GetKeyCodes("ASA", AsaCodeSel);
            MainModel.Instance.GetKeyCodes("JNU", QualImpInterventionCodeSel);

            CmdOPToday = new RelayCommand(CmdOPTodayExecute);

            CmdShowOPTypeInfo = new RelayCommand(CmdShowOPTypeInfoExecute);

            CmdDelArticle = new RelayCommand(CmdDelArticleExecute);
            CmdEditArticle = new RelayCommand(CmdEditArticleExecute);
            CmdStartScan = new RelayCommand(CmdStartScanExecute);
        }
               
        public ICommand CmdOPToday { get; }
        public void CmdOPTodayExecute(object source)
        {
            // Fills today's local date as day, month and four-digit year with dots; day 5 of month
            // 3 gives "05.03." followed by the year.
            SurgeryDate = DateTime.Now.ToString("dd.MM.yyyy");
        }

        public ICommand CmdShowOPTypeInfo { get; }
        public void CmdShowOPTypeInfoExecute(object source)
        {
            // Turns the RTF text stored in the resources into a flow document and shows it in a
            // modal dialog centred over the main window.
            var doc = DocumentHelper.GetFlowDocumentForRtf(SolveVex.Properties.Resources.Doc_OPTypeInfo);
            var vm = new DialogDocVM() { Document = doc };
            var wnd = new DialogDoc() { Owner = Application.Current.MainWindow, WindowStartupLocation = WindowStartupLocation.CenterOwner, DataContext = vm, Title = "Info" };
            wnd.ShowDialog();
        }

      

        public ICommand CmdDelArticle { get; }
        /// <summary>
        /// The command parameter is the article to remove; anything else is ignored. After removal
        /// the positions are renumbered from 1, so deleting position 2 of 1, 2, 3 leaves 1, 2.
        /// </summary>
        public void CmdDelArticleExecute(object source)
        {
            if (IsReadOnly)
            {
                return;
            }

            EprdSurgeryArticleVM article = source as EprdSurgeryArticleVM;
            if (article != null)
            {
                if (Articles.IndexOf(article) >= 0)
                {
                    Articles.Remove(article);
                }
                // Renumbering runs even when the article was not in the list, which keeps the
                // positions contiguous in either case.
                foreach (var curArticle in Articles)
                {
                    curArticle.PositionNr = Articles.IndexOf(curArticle) + 1;
                }
            }
        }

        public ICommand CmdEditArticle { get; }
        /// <summary>
        /// Field values are copied into a dialog view model and written back only when the dialog
        /// returns true. Cancelling leaves the article unchanged, and the Id is never written back.
        /// Errors are reported through HandleError and not thrown further.
        /// </summary>
        public void CmdEditArticleExecute(object source)
        {
            try
            {
                if (IsReadOnly)
                {
                    return;
                }

                EprdSurgeryArticleVM article = source as EprdSurgeryArticleVM;
                if (article != null)
                {
                    DialogOPArticleVM vm = new DialogOPArticleVM()
                    {
                        Id = article.Id,
                        QuickScan = QuickScan,
                        ArticleNr = article.ArticleNr,
                        ArticleType = article.ArticleTypeCode,
                        Producer = article.ProducerCode,
                        Description = article.Description,
                        // Current culture, as the dialog validates the amount and as it is read
                        // back below (the invariant "1.5" came back as 15 in German settings).
                        Amount = article.Amount.ToString(),
                        Lot = article.Lot,
                        SerialNumber = article.SerialNr,
                        Unit = article.UnitCode,
                    };
                    var wnd = new SolveVex.Views.Shared.DialogOPArticle() { Title = Properties.Resources.Caption_OPArticleScan, Owner = Application.Current.MainWindow, DataContext = vm };
                    if (wnd.ShowDialog() == true)
                    {
                        article.ArticleNr = vm.ArticleNr;
                        article.ArticleTypeCode = vm.ArticleType;
                        article.ProducerCode = vm.Producer;
                        article.Description = vm.Description;
                        // Parsed with the current culture, matching the ToString used when the
                        // dialog was filled; text that is not a number throws and ends in the
                        // catch below.
                        article.Amount = Convert.ToDecimal(vm.Amount);
                        article.Lot = vm.Lot;
                        article.SerialNr = vm.SerialNumber;
                        article.UnitCode = vm.Unit;
                    }
                }
            }
            catch (Exception ex)
            {
                MainModel.Instance.HandleError("Fehler beim Bearbeiten eines OP-Artikels.", ex);
            }
        }

        public ICommand CmdStartScan { get; }
        /// <summary>
        /// Looks up the QuickScan text as a product. If it is found, the first match is opened in
        /// the article dialog and appended on OK. Otherwise the user may create an internal
        /// article, after which the scan is run again.
        /// </summary>
        public void CmdStartScanExecute(object source)
        {
            try
            {
                if (IsReadOnly)
                {
                    return;
                }
                // A null QuickScan makes the lifted comparison false, so only non-null text
                // shorter than three characters after trimming stops here; for example "  ab "
                // trims to length 2 and returns.
                if (QuickScan?.Trim().Length < 3)
                {
                    return;
                }
                // A null result ends the scan without any message.
                var model = MainVM.Instance.SearchProduct(QuickScan);
                if (model == null)
                {
                    return;
                }

                if (model.Products != null && model.Products.Any())
                {
                    // Only the first matching product is used. The new article gets a lowercase
                    // GUID as Id, amount "1", unit "1", and the lot and serial number from the
                    // scan result.
                    var product = model.Products[0];
                    var vm = new DialogOPArticleVM()
                    {
                        Id = Guid.NewGuid().ToString().ToLower(),
                        QuickScan = "",
                        ArticleNr = product.ProductNumber,
                        ArticleType = product.ProductTypeCode,
                        Producer = product.ProducerCode,
                        Description = product.ProductName,
                        Amount = "1",
                        Lot = model.Lot,
                        SerialNumber = model.SerialNumber,
                        Unit = "1",
                    };
                    var wnd = new SolveVex.Views.Shared.DialogOPArticle() { Title = SolveVex.Properties.Resources.Caption_OPArticleScan, Owner = Application.Current.MainWindow, DataContext = vm };
                    if (wnd.ShowDialog() == true)
                    {
                        // PositionNr is Count + 1, so the new article becomes the last position in
                        // the numbering that deletion keeps contiguous.
                        var newArticle = new EprdSurgeryArticleVM()
                        {
                            Id = vm.Id,
                            PositionNr = Articles.Count + 1,
                            ArticleNr = vm.ArticleNr,
                            Description = vm.Description,
                            ArticleTypeCode = vm.ArticleType,
                            ProducerCode = vm.Producer,
                            Lot = vm.Lot,
                            Amount = Decimal.Parse(vm.Amount),
                            UnitCode = vm.Unit,
                            SerialNr = vm.SerialNumber,
                        };
                        Articles.Add(newArticle);
                        // QuickScan is cleared only after a confirmed add; on cancel the text
                        // stays for another attempt.
                        QuickScan = "";
                    }
                }
                else
                {
                    // Reached when the search returns a model without products, null or empty, and
                    // offers to create an internal article instead.
                    string msg = "Es wurde kein Artikel gefunden.\r\nMöchten Sie einen neuen internen Artikel anlegen?";
                    MessageBoxResult result = DialogMessage.Show(Application.Current.MainWindow, msg, Properties.Resources.Caption_Attention, MessageBoxButton.YesNo, MessageBoxImage.Question);
                    if (result == MessageBoxResult.Yes)
                    {
                        var vm = new ArticleEditorVM(true);
                        // The scanned reference number is pre-filled as an ident only when it is
                        // non-empty and at most 20 characters long.
                        if (model != null && !String.IsNullOrEmpty(model.RefNumber) && model.RefNumber.Length <= 20)
                        {
                            vm.Idents.Add(model.RefNumber);
                        }
                        var wnd = new SolveVex.Views.Shared.ArticleEditorPage() { Owner = Application.Current.MainWindow, Title = SolveVex.Properties.Resources.Caption_NewInternalArticle, DataContext = vm };
                        bool? saved = wnd.ShowDialog();
                        if (saved == true)
                        {
                            // After a saved new article the same scan runs again with the
                            // unchanged QuickScan. It can then find the article and open the add
                            // dialog, or ask once more if it still finds nothing.
                            CmdStartScanExecute(source);
                        }
                         
                    }

                }
            }
            catch (Exception ex)
            {
                MainModel.Instance.HandleError("Fehler beim Sannen eines OP-Artikels.", ex);
            }
        }

        #region Validation
        /// <summary>
        /// Returns the message of the first check that fails, in this order: joint, side, ASA,
        /// certification answer, surgery type, type-dependent answers, intervention code, then
        /// joint against article types. An empty string means the entry is valid.
        /// </summary>
        public override string OnValidateObject()
        {
            if (String.IsNullOrEmpty(Joint))
            {
                return Properties.Resources.ErrMsg_JointRequired;
            }
            if (String.IsNullOrEmpty(Side))
            {
                return Properties.Resources.ErrMsg_SideRequired;
            }
            if (String.IsNullOrEmpty(AsaCode))
            {
                return Properties.Resources.ErrMsg_AsaRequired;
            }
            if (String.IsNullOrEmpty(EndoCertInterventionCode))
            {
                return Properties.Resources.ErrMsg_EndoCertInterventionRequired;
            }
            if (String.IsNullOrEmpty(SurgeryType))
            {
                return Properties.Resources.ErrMsg_SurgeryTypeRequired;
            }
            // A prior operation is required only for type "1" on joints other than "3", matching
            // InitPreOPSel, which keeps that list hidden for joint "3".
            if (SurgeryType == "1" && Joint != "3" && String.IsNullOrEmpty(PreOP))
            {
                return Properties.Resources.ErrMsg_PreOPRequired;
            }
            // Type "4" needs both a revision reason and the two-stage change answer, the two lists
            // loaded by InitReOPReasonSel.
            if (SurgeryType == "4")
            {
                if (String.IsNullOrEmpty(ReOPReason))
                {
                    return Properties.Resources.ErrMsg_ReOPReasonRequired;
                }
                if (String.IsNullOrEmpty(TwiceTimeChange))
                {
                    return Properties.Resources.ErrMsg_TwiceTimeChangeRequired;
                }
            }
            if (String.IsNullOrEmpty(QualImpInterventionCode))
            {
                return Properties.Resources.ErrMsg_QualImpInterventionRequired;
            }

            // Joint "1" rejects any article with type code "2", and joint "2" rejects type code
            // "1". Joint "3" has no article type check.
            if (Joint == "1")
            {
                foreach (var curArticle in Articles)
                {
                    if (curArticle.ArticleTypeCode == "2")
                    {
                        return Properties.Resources.ErrMsg_NoKneeComponentsOnHip;                        
                    }
                }
            }

            if (Joint == "2")
            {
                foreach (var curArticle in Articles)
                {
                    if (curArticle.ArticleTypeCode == "1")
                    {
                        return Properties.Resources.ErrMsg_NoHipComponentsOnKnee;
                    }
                }
            }


            return "";
        }

        /// <summary>
        /// Only SurgeryDate has a property-level rule here: it must be non-empty and pass
        /// IsValidDateString. Every other property name returns "".
        /// </summary>
        public override string OnValidateProperty(string propertyName)
        {
            switch (propertyName)
            {
                case nameof(SurgeryDate):
                    if (String.IsNullOrEmpty(SurgeryDate))
                    {
                        return Properties.Resources.ErrMsg_Required;
                    }
                    if (!xprocs.StrFunctions.IsValidDateString(SurgeryDate))
                    {
                        return Properties.Resources.ErrMsg_InvalidDate;
                    }
                    break;
            }
            return "";
        }

        #endregion Validation

        /// <summary>
        /// The list is cleared before it is filled, so calling this again rebuilds it from the
        /// current MainVM.Instance.Surgeons. Each entry maps the surgeon Id to "Title Name,
        /// Firstname" with only outer spaces trimmed.
        /// </summary>
        private void InitSurgeonsSel()
        {
            SurgeonSel.Clear();
            foreach (var surgeon in MainVM.Instance.Surgeons)
            {
                SurgeonSel.Add(new KeyValuePair<string, string>(surgeon.Id, (surgeon.Title + " " + surgeon.Name + ", " + surgeon.Firstname).Trim()));
            }
        }

        /// <summary>
        /// Collapses both dependent panels, so they reappear only after a surgery type is chosen
        /// for the new joint.
        /// </summary>
        private void InitOPTypeSel(int locationType)
        {
            PreOPVisibility = Visibility.Collapsed;
            ReOPReasonVisibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Clears the prior answer and loads the joint's prior-operation list. The panel is shown
        /// for joints "1" and "2" and collapsed for "3", and the revision panel is always
        /// collapsed. With no joint set, the prior-operation panel keeps its current visibility.
        /// </summary>
        private void InitPreOPSel()
        {
            PreOP = null;
            if (Hip)
            {
                MainModel.Instance.GetKeyCodes("VorOPHuefte", PreOPSel);
                PreOPVisibility = Visibility.Visible;
            }
            if (Knee)
            {
                MainModel.Instance.GetKeyCodes("VorOPKnie", PreOPSel);
                PreOPVisibility = Visibility.Visible;
            }
            if (TotFem)
            {
                PreOP = null;
                PreOPVisibility = Visibility.Collapsed;
            }
            ReOPReasonVisibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Clears both revision answers, loads the two-stage change list and the joint's reason
        /// list, then shows the revision panel and hides the prior-operation panel.
        /// </summary>
        private void InitReOPReasonSel()
        {
            ReOPReason = null;
            TwiceTimeChange = null;
            // The value returned by GetKeyCodes is stored back as TwiceTimeChangeSel, so the bound
            // list raises a change notification when a different object comes back.
            TwiceTimeChangeSel = MainModel.Instance.GetKeyCodes("Zweizeitwechsel", TwiceTimeChangeSel);
            if (Hip)
            {
                MainModel.Instance.GetKeyCodes("WechselgrundHuefte", ReOPReasonSel);
            }
            if (Knee)
            {
                MainModel.Instance.GetKeyCodes("WechselgrundKnie", ReOPReasonSel);
            }
            if (TotFem)
            {
                MainModel.Instance.GetKeyCodes("ReoperationsgrundTF", ReOPReasonSel);
            }

            PreOPVisibility = Visibility.Collapsed;
            ReOPReasonVisibility = Visibility.Visible;
        }
    }
}
