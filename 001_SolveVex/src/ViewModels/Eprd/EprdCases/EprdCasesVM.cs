/*
 * Drives the case overview screen. One search group, SearchGroup, holds the chosen list type and
 * the selected row. Every command reads these two values to decide whether it is enabled and which
 * case it acts on. The list commands go through ShowList, and selection changes go through
 * OnSelectedCaseChanged; both re-raise CanExecuteChanged on the commands. A case action either
 * loads the case with ReadCase and opens the modal editor through EditCase, or calls a state
 * method on a fresh EprdCaseModelClient and refreshes the grid. A negative return from any of
 * these model calls counts as failure and goes to MainModel.Instance.HandleError.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Resources;
using SolveVex.Models;
using SolveVex.Models.Bralador;
using SolveVex.Models.Bralador.EprdCases;
using SolveVex.Models.Shared;
using SolveVex.Properties;
using SolveVex.ViewModels.Bralador;
using SolveVex.ViewModels.Bralador.BraladorCases;
using SolveVex.ViewModels.Bralador.EprdCases;
using SolveVex.Views.Eprd.EprdCases;
using SolveVex.Views.Shared;
using EPRDCommon.WPF;
using EprdEditServiceContracts.CommandModels;
using Svg2Xaml;

namespace SolveVex.ViewModels.Eprd.EprdCases
{
    /// <summary>
    /// View model for the case overview: switches between the work, for-transfer, archive, locked
    /// and reversed lists and runs every action on a case. Which actions are offered depends on the
    /// list (and so the case state) and on the user's roles, as in the revocation and disclosure
    /// overviews.
    /// </summary>
    public class EprdCasesVM : ViewModelBase
    {
        #region "Attribute"

        /// <summary>
        /// Used for the creation, change, release and transfer stamps handed to the editor. It
        /// gives a two-digit day and month, a four-digit year and a 24-hour time to the second.
        /// </summary>
        private const string TimeStampFormat = "dd.MM.yyyy HH:mm:ss";
        /// <summary>
        /// Date-only format, used for the entry date, birthday and surgery date in the editor and
        /// for the passport fields.
        /// </summary>
        private const string DateFormat = "dd.MM.yyyy";

        /// <summary>
        /// Cached logo drawing. It is filled on the first read of Logo that finds the resource.
        /// </summary>
        private DrawingImage _logo;
        private string _currentSearchHeader;
        /// <summary>
        /// Holds the grid page. It is set once in the constructor and then only read.
        /// </summary>
        private Page _activeGridPage;
        /// <summary>
        /// Only the work flag starts true, matching the work list loaded at the end of the
        /// constructor. In this class only EditCase writes IsWorkActive, and none of the five
        /// setters switches the list by itself.
        /// </summary>
        private bool _isWorkActive = true;
        private bool _isForTransferActive;
        private bool _isArchiveActive;
        private bool _isLockedActive;
        private bool _isReversedActive;

        #endregion

        #region "Konstruktor"

        public EprdCasesVM()
        {
            // The three strings are passed to the search group as they stand; their meaning is
            // defined there.
            this.SearchGroup = new BraladorSearchCasesVM("optKHIntKennz", "optPatName", "optPatVersNr");
            // Subscribed before any search runs. From then on, every change of the selected row
            // re-evaluates the command states through OnSelectedCaseChanged.
            this.SearchGroup.OnSelectedRowChanged += this.OnSelectedCaseChanged;

            // The page gets this view model as DataContext, so its bindings reach the commands and
            // the SearchGroup property of this class.
            this.ActiveGridPage = new EprdSearchCasesPage() { DataContext = this };

            // Listen
            this.CmdShowCases = new RelayCommand(this.CmdShowCasesExecute);
            // The four lists other than the work list share one CanExecute. It depends only on the
            // user's role, never on the selected row.
            this.CmdShowCasesForTransfer = new RelayCommand(this.CmdShowCasesForTransferExecute, this.CmdShowOtherListsCanExecute);
            this.CmdShowArchiveCases = new RelayCommand(this.CmdShowArchiveCasesExecute, this.CmdShowOtherListsCanExecute);
            this.CmdShowLockedCases = new RelayCommand(this.CmdShowLockedCasesExecute, this.CmdShowOtherListsCanExecute);
            this.CmdShowReversedCases = new RelayCommand(this.CmdShowReversedCasesExecute, this.CmdShowOtherListsCanExecute);

            // Fälle-Toolbar
            this.CmdNewCase = new RelayCommand(this.CmdNewCaseExecute);
            // IsRowSelected only needs a selected row. IsRowActionAllowed also applies the
            // "Erfasser" rule for the for-transfer and archive lists. The Cmd*CanExecute methods
            // add rules for the list they belong to on top of these.
            this.CmdEditCase = new RelayCommand(this.CmdEditCaseExecute, this.CmdEditCaseCanExecute);
            this.CmdViewCase = new RelayCommand(this.CmdViewCaseExecute, this.IsRowSelected);
            this.CmdCopyCase = new RelayCommand(this.CmdCopyCaseExecute, this.IsRowSelected);
            this.CmdDeleteCase = new RelayCommand(this.CmdDeleteCaseExecute, this.CmdDeleteCaseCanExecute);
            this.CmdLockCase = new RelayCommand(this.CmdLockCaseExecute, this.CmdLockCaseCanExecute);
            this.CmdUnlockCase = new RelayCommand(this.CmdUnlockCaseExecute, this.CmdUnlockCaseCanExecute);
            this.CmdReworkCase = new RelayCommand(this.CmdReworkCaseExecute, this.CmdReworkCaseCanExecute);
            this.CmdSendToReg = new RelayCommand(this.CmdSendToRegExecute, this.CmdSendToRegCanExecute);
            this.CmdReverseCase = new RelayCommand(this.CmdReverseCaseExecute, this.CmdReverseCaseCanExecute);
            this.CmdPrintCase = new RelayCommand(this.CmdPrintCaseExecute, this.IsRowActionAllowed);
            this.CmdPrintPassport = new RelayCommand(this.CmdPrintPassportExecute, this.IsRowActionAllowed);

            // DoubleClick
            this.CmdDblClickSearchResRow = new RelayCommand(this.CmdDblClickSearchResRowExecute);

            // The work list is loaded at construction, so the screen opens with the overview.
            this.CmdShowCasesExecute(this);
        }

        #endregion

        #region "Properties"

        public DrawingImage Logo
        {
            get
            {
                // Lazy load: the SVG is read and converted at most once. While no resource info
                // comes back, _logo stays null and every read of Logo tries again.
                if (this._logo == null)
                {
                    StreamResourceInfo resourceInfo = Application.GetResourceStream(new Uri("pack://application:,,,/Resources/EPRD_Logo.svg", UriKind.RelativeOrAbsolute));
                    if (resourceInfo != null)
                    {
                        // The using block disposes the resource stream once SvgReader.Load has
                        // returned, whether it succeeded or threw.
                        using (resourceInfo.Stream)
                        {
                            this._logo = SvgReader.Load(resourceInfo.Stream);
                        }
                    }
                }
                return this._logo;
            }
        }

        public string CurrentSearchHeader
        {
            get => this._currentSearchHeader;
            set
            {
                // Unlike the Is*Active flags, this setter raises the change even when the value is
                // the same. ShowList sets the header on every list switch.
                this._currentSearchHeader = value;
                this.RaisePropertyChanged("CurrentSearchHeader");
            }
        }

        public Page ActiveGridPage
        {
            get => this._activeGridPage;
            set
            {
                // Raises the change so that bindings on ActiveGridPage pick up a replaced page.
                this._activeGridPage = value;
                this.RaisePropertyChanged("ActiveGridPage");
            }
        }

        /// <summary>
        /// Get-only: created once in the constructor and never replaced. The event subscription
        /// made there therefore holds for the whole life of this object.
        /// </summary>
        public BraladorSearchCasesVM SearchGroup { get; }

        public bool IsWorkActive
        {
            get => this._isWorkActive;
            set
            {
                // Returning early on an equal value suppresses redundant PropertyChanged
                // notifications. The four flags below use the same pattern.
                if (this._isWorkActive == value)
                {
                    return;
                }
                this._isWorkActive = value;
                this.RaisePropertyChanged("IsWorkActive");
            }
        }

        public bool IsForTransferActive
        {
            get => this._isForTransferActive;
            set
            {
                if (this._isForTransferActive == value)
                {
                    return;
                }
                this._isForTransferActive = value;
                this.RaisePropertyChanged("IsForTransferActive");
            }
        }

        public bool IsArchiveActive
        {
            get => this._isArchiveActive;
            set
            {
                if (this._isArchiveActive == value)
                {
                    return;
                }
                this._isArchiveActive = value;
                this.RaisePropertyChanged("IsArchiveActive");
            }
        }

        public bool IsLockedActive
        {
            get => this._isLockedActive;
            set
            {
                if (this._isLockedActive == value)
                {
                    return;
                }
                this._isLockedActive = value;
                this.RaisePropertyChanged("IsLockedActive");
            }
        }

        public bool IsReversedActive
        {
            get => this._isReversedActive;
            set
            {
                if (this._isReversedActive == value)
                {
                    return;
                }
                this._isReversedActive = value;
                this.RaisePropertyChanged("IsReversedActive");
            }
        }

        #endregion

        #region "Commands"

        #region "Listen"

        // Arbeitsliste: Neu, Geändert, Fehler
        public ICommand CmdShowCases { get; }
        /// <summary>
        /// Always enabled, because CmdShowCases has no CanExecute. This is how the "Aufnehmender"
        /// role still reaches its one list.
        /// </summary>
        public void CmdShowCasesExecute(object source)
        {
            this.ShowList(SearchGroupType.Work, Resources.Caption_CaseOverview);
        }

        // Zur Übertragung: Freigegeben, Übertragungsfehler
        public ICommand CmdShowCasesForTransfer { get; }
        public void CmdShowCasesForTransferExecute(object source)
        {
            this.ShowList(SearchGroupType.ForTransfer, Resources.Caption_ForTransfer);
        }

        // Archiv: OK
        public ICommand CmdShowArchiveCases { get; }
        public void CmdShowArchiveCasesExecute(object source)
        {
            this.ShowList(SearchGroupType.Archive, Resources.Caption_OverviewArchivCases);
        }

        // Gesperrt
        public ICommand CmdShowLockedCases { get; }
        public void CmdShowLockedCasesExecute(object source)
        {
            this.ShowList(SearchGroupType.Locked, Resources.Caption_OverviewLockedCases);
        }

        // Storniert
        public ICommand CmdShowReversedCases { get; }
        public void CmdShowReversedCasesExecute(object source)
        {
            this.ShowList(SearchGroupType.Reversed, Resources.Caption_OverviewReversedCases);
        }

        /// <summary>
        /// As in the sibling overviews, the "Aufnehmender" role sees only the work list.
        /// </summary>
        public bool CmdShowOtherListsCanExecute(object source)
        {
            // Queried against MainVM.Instance each time CanExecute runs. A role change therefore
            // shows only after CanExecuteChanged is raised, for example from
            // OnSelectedCaseChanged.
            return !MainVM.Instance.IsUserInRole("Aufnehmender");
        }

        #endregion

        #region "Fälle-Commands"

        // Neu
        public ICommand CmdNewCase { get; }
        public void CmdNewCaseExecute(object source)
        {
            try
            {
                // One timestamp string serves as both creation and change date, so the two are
                // identical on a new case.
                string now = DateTime.Now.ToString(TimeStampFormat);
                // A fresh Guid string becomes the case Id. Nothing is stored unless the editor
                // saves the case.
                EprdCaseEditorVM editorModel = new EprdCaseEditorVM()
                {
                    Id = Guid.NewGuid().ToString(),
                    InsertMode = true,
                    State = 1, // state new
                    CreatorId = MainVM.Instance.UserId,
                    CreatorDisplayName = MainVM.Instance.UserDisplayName,
                    CreationDate = now,
                    // The editor parses ChangeDate on save, so a new case needs it as well.
                    ChangeDate = now
                };

                // The patient data handed over on the command line fills the first new case only.
                CliModel cli = CliModel.Instance;
                // IsHandled is set before any field is copied. Even if a conversion below throws,
                // the command-line data is not applied to a later new case.
                if (!cli.IsHandled)
                {
                    cli.IsHandled = true;
                    editorModel.EntryDate = cli.AufnDatum;
                    editorModel.KISCaseNr = cli.KhIntKennz;
                    editorModel.InsuranceInstitutionNr = cli.KkPat;
                    editorModel.InsuranceNr = cli.VNrPat;
                    editorModel.Birthday = cli.GebDatumPat;
                    // Maps the sex code without regard to case: "m" or "M" gives "1", "w" or "W"
                    // gives "2", and anything else, including null, gives null.
                    editorModel.Sex = cli.Geschlecht?.ToLower() == "m" ? "1" : cli.Geschlecht?.ToLower() == "w" ? "2" : null;
                    editorModel.Height = cli.KoerperGroesse;
                    editorModel.Weight = cli.KoerperGewicht;
                    // A null or empty value becomes -1. Any other value must be an integer string,
                    // so "1" gives 1. A non-numeric value throws, lands in the catch below, and no
                    // editor opens. The three lines below follow the same rule.
                    editorModel.AssentReg = string.IsNullOrEmpty(cli.EwReg) ? -1 : Convert.ToInt32(cli.EwReg);
                    editorModel.AssentSave = string.IsNullOrEmpty(cli.EwSpei) ? -1 : Convert.ToInt32(cli.EwSpei);
                    editorModel.AssentWarn = string.IsNullOrEmpty(cli.EwFrueh) ? -1 : Convert.ToInt32(cli.EwFrueh);
                    editorModel.AssentStat = string.IsNullOrEmpty(cli.EwKhAw) ? -1 : Convert.ToInt32(cli.EwKhAw);
                    editorModel.Title = cli.Titel;
                    editorModel.FirstName = cli.Vorname;
                    editorModel.Name = cli.Nachname;
                    editorModel.Street = cli.Strasse;
                    editorModel.Zip = cli.Plz;
                    editorModel.Town = cli.Ort;
                }

                // EditCase blocks until the modal editor closes and refreshes the list only if the
                // editor saved.
                this.EditCase(editorModel, Resources.Caption_CreateCase);
            }
            catch (Exception ex)
            {
                MainModel.Instance.HandleError("Fehler beim Anlegen eines Falls.", ex);
            }
        }

        // Bearbeiten
        public ICommand CmdEditCase { get; }
        /// <summary>
        /// Cases of the work list and, after a question, transferred cases of the archive can be
        /// edited; released cases must be taken back first, locked and reversed cases are closed.
        /// </summary>
        public bool CmdEditCaseCanExecute(object source)
        {
            // IsRowActionAllowed runs first and returns false without a selected row. The list
            // test is therefore only reached, and the execute method only goes on, when a row
            // exists.
            return this.IsRowActionAllowed(source)
                && (this.SearchGroup.SGType == SearchGroupType.Work || this.SearchGroup.SGType == SearchGroupType.Archive);
        }
        public void CmdEditCaseExecute(object source)
        {
            try
            {
                // Taken before the check, but only dereferenced after CmdEditCaseCanExecute has
                // confirmed that a row is selected.
                SearchCasesOverviewResultEntry selectedRow = this.SearchGroup.SelectedRow;
                // The double-click path skips CanExecute, so the rule is checked here again.
                if (!this.CmdEditCaseCanExecute(source))
                {
                    return;
                }

                // Only a row with Transfered equal to 1 asks the question. Answering No, or
                // closing the dialog, cancels. Rows with any other value open without asking.
                if (selectedRow.Transfered == 1
                    && DialogMessage.Show(Application.Current.MainWindow, Resources.Question_CaseAlreadyTransferedAksEdit, Resources.Caption_Attention, MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                {
                    return;
                }

                // The row supplies only the Id; the full case comes from ReadCase. When that
                // returns null, the error has already been reported.
                EprdCaseModelClient model = this.ReadCase(selectedRow.Id);
                if (model == null)
                {
                    return;
                }

                EprdCaseEditorVM editorModel = this.MapCaseModelToCaseEditorModel(model);
                editorModel.InsertMode = false;
                // Every edit is saved as state 2, whatever the state was before. For example, a
                // new case in state 1 comes back from the editor as state 2.
                editorModel.State = 2; // state changed
                if (selectedRow.Transfered == 1)
                {
                    // The notice goes to the editor only for transferred cases, the same ones that
                    // needed the question above.
                    editorModel.Message = Resources.Info_ChangeRestrictionForSendedCase;
                }
                this.EditCase(editorModel, Resources.Caption_EditCase);
            }
            catch (Exception ex)
            {
                MainModel.Instance.HandleError("Fehler beim Bearbeiten eines Falls.", ex);
            }
        }

        // Ansehen
        public ICommand CmdViewCase { get; }
        public void CmdViewCaseExecute(object source)
        {
            try
            {
                if (this.SearchGroup.SelectedRow == null)
                {
                    return;
                }

                // Viewing uses the same load and mapping as editing. It skips the transfer
                // question, the state change and the list rules; only a selected row is needed.
                EprdCaseModelClient model = this.ReadCase(this.SearchGroup.SelectedRow.Id);
                if (model == null)
                {
                    return;
                }

                EprdCaseEditorVM editorModel = this.MapCaseModelToCaseEditorModel(model);
                // State is left as mapped, so the viewer shows the case's current state and not
                // state 2.
                editorModel.InsertMode = false;
                // Set last: the editor pushes the flag only to the surgeries it holds already.
                editorModel.IsReadOnly = true;
                this.EditCase(editorModel, Resources.Caption_ViewCase);
            }
            catch (Exception ex)
            {
                MainModel.Instance.HandleError("Fehler beim Anzeigen eines Falls.", ex);
            }
        }

        // Kopieren
        public ICommand CmdCopyCase { get; }
        public void CmdCopyCaseExecute(object source)
        {
            try
            {
                if (this.SearchGroup.SelectedRow == null)
                {
                    return;
                }

                EprdCaseModelClient model = this.ReadCase(this.SearchGroup.SelectedRow.Id);
                if (model == null)
                {
                    return;
                }

                // The copy is a new case of the current user: new Ids throughout, no registry data.
                DateTime now = DateTime.Now;
                // Only this in-memory copy is changed. The source case in storage keeps its Id and
                // data.
                model.Id = Guid.NewGuid().ToString();
                // The current user becomes the typist. The mapping below therefore looks up this
                // user's name in Typists, or shows "?" if the user is not listed there.
                model.FkTypist = MainVM.Instance.UserId;
                model.State = 1; // state new
                // SetId, Version, Transfered and the release and transfer stamps are reset, so the
                // copy carries none of the source's registry state.
                model.SetId = null;
                model.Version = 0;
                model.Transfered = 0;
                model.CreationTS = now;
                model.ChangeTS = now;
                model.ReleaseTS = null;
                model.TransferTS = null;
                // Surgeries and articles get new Ids too, so no Id in the copy matches one in the
                // source.
                foreach (SurgeryModel surgery in model.Surgeries)
                {
                    surgery.Id = Guid.NewGuid().ToString();
                    foreach (SurgeryArticleModel article in surgery.Articles)
                    {
                        article.Id = Guid.NewGuid().ToString().ToLower();
                    }
                }

                // Mapping runs after the resets, so the editor receives the new Ids, state 1 and
                // cleared stamps. Its ChangeDate equals the copy time.
                EprdCaseEditorVM editorModel = this.MapCaseModelToCaseEditorModel(model);
                // Insert mode makes the editor treat the copy as a new case. It exists only in
                // memory until the editor saves it.
                editorModel.InsertMode = true;
                this.EditCase(editorModel, Resources.Caption_CreateCase);
            }
            catch (Exception ex)
            {
                MainModel.Instance.HandleError("Fehler beim Kopieren eines Falls.", ex);
            }
        }

        // Löschen
        public ICommand CmdDeleteCase { get; }
        /// <summary>
        /// Only cases that never reached the registry can be deleted: work and locked lists.
        /// </summary>
        public bool CmdDeleteCaseCanExecute(object source)
        {
            // SelectedRow is only dereferenced after IsRowActionAllowed has confirmed a row. For
            // example, a locked case with Transfered 0 can be deleted, while an archive case
            // cannot, whatever its flag.
            return this.IsRowActionAllowed(source)
                && this.SearchGroup.SelectedRow.Transfered != 1
                && (this.SearchGroup.SGType == SearchGroupType.Work || this.SearchGroup.SGType == SearchGroupType.Locked);
        }
        public void CmdDeleteCaseExecute(object source)
        {
            try
            {
                // Short-circuit evaluation shows the confirmation only when the rule holds. Any
                // answer other than Yes cancels.
                if (!this.CmdDeleteCaseCanExecute(source)
                    || DialogMessage.Show(Application.Current.MainWindow, Resources.Question_Delete, Resources.Caption_Attention, MessageBoxButton.YesNo, MessageBoxImage.Asterisk) != MessageBoxResult.Yes)
                {
                    return;
                }

                // A model holding only the Id is passed to Delete; no read happens first.
                EprdCaseModelClient model = new EprdCaseModelClient { Id = this.SearchGroup.SelectedRow.Id };
                if (model.Delete() < 0)
                {
                    MainModel.Instance.HandleError(Resources.ErrMsg_DeleteCase, model.LastErrorMessage, model.LastErrorMessageDetails);
                    return;
                }
                // The grid is refreshed only after success. On failure the service message and
                // details are reported, and the list stays as it was.
                this.SearchGroup.Search();
            }
            catch (Exception ex)
            {
                MainModel.Instance.HandleError("Fehler beim Löschen eines Falls.", ex);
            }
        }

        // Sperren
        public ICommand CmdLockCase { get; }
        public bool CmdLockCaseCanExecute(object source)
        {
            // Only work-list cases can be locked. The locked list offers unlock and delete
            // instead.
            return this.IsRowActionAllowed(source) && this.SearchGroup.SGType == SearchGroupType.Work;
        }
        public void CmdLockCaseExecute(object source)
        {
            try
            {
                if (!this.CmdLockCaseCanExecute(source)
                    || DialogMessage.Show(Application.Current.MainWindow, Resources.Question_Lock, Resources.Caption_Attention, MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                {
                    return;
                }

                // Lock, like Delete, works on a model that carries only the Id.
                EprdCaseModelClient model = new EprdCaseModelClient { Id = this.SearchGroup.SelectedRow.Id };
                if (model.Lock() < 0)
                {
                    MainModel.Instance.HandleError(Resources.ErrMsg_LockCase, model.LastErrorMessage, model.LastErrorMessageDetails);
                    return;
                }
                this.SearchGroup.Search();
            }
            catch (Exception ex)
            {
                MainModel.Instance.HandleError("Fehler beim Sperren eines Falls.", ex);
            }
        }

        // Entsperren (gesperrt -> Arbeitsliste)
        public ICommand CmdUnlockCase { get; }
        public bool CmdUnlockCaseCanExecute(object source)
        {
            // Unlock is offered only in the locked list and rework only in the for-transfer list.
            // Both end in the same ReturnCaseToWork.
            return this.IsRowActionAllowed(source) && this.SearchGroup.SGType == SearchGroupType.Locked;
        }
        public void CmdUnlockCaseExecute(object source)
        {
            // The rule is checked again because Execute can be called without CanExecute having
            // been asked.
            if (this.CmdUnlockCaseCanExecute(source))
            {
                this.ReturnCaseToWork();
            }
        }

        // Nachbearbeiten (zur Übertragung -> Arbeitsliste)
        public ICommand CmdReworkCase { get; }
        public bool CmdReworkCaseCanExecute(object source)
        {
            // The for-transfer list holds released cases. This command takes one back so that it
            // can be edited again.
            return this.IsRowActionAllowed(source) && this.SearchGroup.SGType == SearchGroupType.ForTransfer;
        }
        public void CmdReworkCaseExecute(object source)
        {
            if (this.CmdReworkCaseCanExecute(source))
            {
                this.ReturnCaseToWork();
            }
        }

        // Melden: alle freigegebenen Fälle an das Register
        public ICommand CmdSendToReg { get; }
        public bool CmdSendToRegCanExecute(object source)
        {
            // Only the "Admin" and "Arzt" roles may report to the registry, and not while a
            // transfer runs (CmdsEnabled false): a second run would send the same cases again.
            return MainVM.Instance.CmdsEnabled && (MainVM.Instance.IsUserInRole("Admin") || MainVM.Instance.IsUserInRole("Arzt"));
        }
        /// <summary>
        /// async void: no caller can await this method or catch its exceptions. The try block and
        /// the finally reset below therefore handle every failure here.
        /// </summary>
        public async void CmdSendToRegExecute(object source)
        {
            // A click queued before the button was disabled still arrives here.
            if (!this.CmdSendToRegCanExecute(source))
            {
                return;
            }
            StringBuilder report = new StringBuilder();
            try
            {
                // Filled by GetCasesForTransfer with the Ids to send. That call runs on the UI
                // thread, before any progress is shown.
                List<string> caseIds = new List<string>();
                EprdCaseModelClient listModel = new EprdCaseModelClient();
                // A failed read reports the error and returns. The finally block still runs, while
                // the report dialog and refresh after it are skipped.
                if (listModel.GetCasesForTransfer(caseIds) < 0)
                {
                    MainModel.Instance.HandleError(Resources.ErrMsg_GetCasesForTransfer, listModel.LastErrorMessage, listModel.LastErrorMessageDetails);
                    return;
                }

                // The report starts with the count, so even zero cases produce a non-empty report
                // and a dialog.
                report.AppendLine($"{Resources.Caption_CasesCount}: {caseIds.Count}");
                // Disabled only once the case list is known. The finally block sets it back on
                // every path.
                MainVM.Instance.CmdsEnabled = false;
                for (int i = 0; i < caseIds.Count; i++)
                {
                    // The progress text counts from 1: while the second of five cases is being
                    // sent it shows "(2/5)".
                    MainVM.Instance.StateInfo = $"{Resources.Msg_Transfering} ({i + 1}/{caseIds.Count})";
                    EprdCaseModelClient model = new EprdCaseModelClient { Id = caseIds[i] };
                    // Captured by the lambda and read only after the await, once the task has
                    // finished. Each case gets its own variable.
                    string error = null;
                    // The service calls run off the UI thread, so the progress shows between cases.
                    // The case is read back afterwards for the state the registry answer left it in.
                    await Task.Run(() =>
                    {
                        if (model.SendToReg() < 0)
                        {
                            // The registry's reasons travel in the details (as the revocation send shows them).
                            error = model.LastErrorMessage + "\r\n" + model.LastErrorMessageDetails;
                        }
                        model.Read();
                    });
                    string stateText;
                    // The state text comes from the shared key table. For an unknown state,
                    // TryGetValue leaves stateText null, which prints as "?".
                    BraladorMainModel.GetInstance().GetStateKeys().TryGetValue(model.State, out stateText);
                    // Each line names the case by its KIS case number, or by its Id if that is
                    // null, followed by the state text. " - " and the error are added only when
                    // the send failed.
                    report.AppendLine($"{model.KISCaseNr ?? model.Id}: {stateText ?? "?"}" + (error == null ? "" : $" - {error}"));
                    // Integer percent after each case: with 3 cases the values are 33, 66 and 100.
                    MainVM.Instance.Progress = (i + 1) * 100 / caseIds.Count;
                }
            }
            catch (Exception ex)
            {
                // An exception ends the loop. The cases already sent keep their report lines, and
                // the dialog below still shows them.
                MainModel.Instance.HandleError(Resources.ErrMsg_SendCase, ex);
            }
            finally
            {
                // Runs on every exit from the try, including early returns and exceptions. The
                // commands are enabled again and the progress state is cleared.
                MainVM.Instance.CmdsEnabled = true;
                MainVM.Instance.StateInfo = "";
                MainVM.Instance.Progress = 0;
            }

            // The report is empty only when an exception came before the count line was written.
            // In that case no dialog and no refresh follow.
            if (report.Length > 0)
            {
                DialogMessage.Show(Application.Current.MainWindow, report.ToString(), Resources.Caption_SendToReg, MessageBoxButton.OK, MessageBoxImage.Information);
                // The refresh follows the report dialog, so the grid shows the states that the
                // registry answers left behind.
                this.SearchGroup.Search();
            }
        }

        // Stornieren (im Register übertragene Fälle)
        public ICommand CmdReverseCase { get; }
        public bool CmdReverseCaseCanExecute(object source)
        {
            // Reversal needs a selected row in the archive list and the same rights as sending:
            // the "Admin" or "Arzt" role and no transfer running.
            return this.IsRowSelected(source)
                && this.SearchGroup.SGType == SearchGroupType.Archive
                && this.CmdSendToRegCanExecute(source);
        }
        public void CmdReverseCaseExecute(object source)
        {
            try
            {
                if (!this.CmdReverseCaseCanExecute(source))
                {
                    return;
                }

                // Reverse works on the Id alone. Success refreshes the grid; failure reports the
                // service message.
                EprdCaseModelClient model = new EprdCaseModelClient { Id = this.SearchGroup.SelectedRow.Id };
                if (model.Reverse() < 0)
                {
                    MainModel.Instance.HandleError(Resources.ErrMsg_ReversCase, model.LastErrorMessage, model.LastErrorMessageDetails);
                    return;
                }
                this.SearchGroup.Search();
            }
            catch (Exception ex)
            {
                MainModel.Instance.HandleError("Fehler beim Stornieren eines Falls.", ex);
            }
        }

        // Falldatensatz drucken
        public ICommand CmdPrintCase { get; }
        public void CmdPrintCaseExecute(object source)
        {
            try
            {
                // Guard for direct calls. The command's CanExecute already requires a row and
                // applies the role rule.
                if (this.SearchGroup.SelectedRow == null)
                {
                    return;
                }

                EprdCaseModelClient model = this.ReadCase(this.SearchGroup.SelectedRow.Id);
                if (model == null)
                {
                    return;
                }
                // The print dialog links the surgery and article tables of the print XML; a case
                // without surgeries has neither and would fail inside the dialog.
                if (!model.Surgeries.Any())
                {
                    DialogMessage.Show(Application.Current.MainWindow, Resources.ErrMsg_CaseDataIncomplete, Resources.Caption_Attention, MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                // The dialog receives the template file name and the case converted to print XML.
                TCPrintDialog printDialog = new TCPrintDialog("CaseSheetTemplate.txt", model.ConvertToPrintXml())
                {
                    Owner = Application.Current.MainWindow,
                    Title = Resources.Caption_Print
                };
                printDialog.ShowDialog();
            }
            catch (Exception ex)
            {
                MainModel.Instance.HandleError("Fehler beim Drucken eines Falls.", ex);
            }
        }

        // Implantatpass drucken: ein Pass je Operation
        public ICommand CmdPrintPassport { get; }
        public void CmdPrintPassportExecute(object source)
        {
            try
            {
                if (this.SearchGroup.SelectedRow == null)
                {
                    return;
                }

                EprdCaseModelClient model = this.ReadCase(this.SearchGroup.SelectedRow.Id);
                if (model == null)
                {
                    return;
                }

                // The hospital is the licensed tenant; without one the field stays empty.
                MandantModelClient mandant = new MandantModelClient();
                // Read once, before the loop, and shared by every passport of this case.
                mandant.Read();

                // One passport per surgery, in ascending surgery number. Each surgery gets its own
                // DialogPrint.Show call, so a case with three surgeries leads to three print
                // calls.
                foreach (SurgeryModel surgery in model.Surgeries.OrderBy(x => x.Number))
                {
                    // Title and name, and zip and town, are joined with a space and trimmed. With
                    // an empty title and the name "X", the field becomes "X", not " X". Joint,
                    // side and producer codes become text through GetKeyDescription with the
                    // groups "Gelenk", "Seite" and "Hersteller".
                    EprdPassportVM passport = new EprdPassportVM()
                    {
                        PrintDate = DateTime.Now.ToString(DateFormat),
                        PatFirstname = model.FirstName,
                        PatLastname = (model.Title + " " + model.Name).Trim(),
                        PatStreetAndNr = model.Street,
                        PatZipAndTown = (model.Zip + " " + model.Town).Trim(),
                        PatBirthdate = model.Birthday.ToString(DateFormat),
                        Hospital = mandant.MandantName,
                        Joint = MainModel.Instance.GetKeyDescription("Gelenk", surgery.JointCode),
                        Side = MainModel.Instance.GetKeyDescription("Seite", surgery.SideCode),
                        SurgeryDate = surgery.SurgeryDate.ToString(DateFormat),
                        SurgeonTitle = surgery.SurgeonTitle,
                        SurgeonFullName = (surgery.SurgeonFirstname + " " + surgery.SurgeonName).Trim()
                    };

                    // The passport has nine article slots (Prod_n, ArtNrLot_n, ArtBez_n).
                    int slot = 0;
                    // Articles are taken in position order and cut off after nine, so further
                    // articles of the surgery do not appear on the passport. slot runs from 1 up
                    // to at most 9.
                    foreach (SurgeryArticleModel article in surgery.Articles.OrderBy(x => x.PositionNr).Take(9))
                    {
                        slot++;
                        // The lot takes precedence over the serial number; only an empty or null
                        // lot falls back to SerialNr. Article number A1 with no lot and serial S5
                        // gives "A1 / S5".
                        string lotOrSerial = string.IsNullOrEmpty(article.Lot) ? article.SerialNr : article.Lot;
                        // The property is looked up by name through reflection, so the slot number
                        // selects Prod_1 to Prod_9. Slots above the article count are left unset.
                        typeof(EprdPassportVM).GetProperty("Prod_" + slot).SetValue(passport, MainModel.Instance.GetKeyDescription("Hersteller", article.ProducerCode));
                        typeof(EprdPassportVM).GetProperty("ArtNrLot_" + slot).SetValue(passport, article.ArticleNr + " / " + lotOrSerial);
                        typeof(EprdPassportVM).GetProperty("ArtBez_" + slot).SetValue(passport, article.Description);
                    }

                    // Each passport is printed with a new EprdPassportPage bound to that surgery's
                    // data.
                    DialogPrint.Show(Application.Current.MainWindow, new EprdPassportPage(), passport);
                }
            }
            catch (Exception ex)
            {
                MainModel.Instance.HandleError("Fehler beim Drucken eines Implantatpasses.", ex);
            }
        }

        // Doppelklick auf Ergebnis-Zeile
        public ICommand CmdDblClickSearchResRow { get; }
        /// <summary>
        /// Example: in the locked list editing is not allowed, so a double-click on a row opens the
        /// read-only view. With no row selected, nothing happens.
        /// </summary>
        public void CmdDblClickSearchResRowExecute(object source)
        {
            // Edits where editing is allowed, otherwise the case is only shown.
            if (this.CmdEditCaseCanExecute(source))
            {
                this.CmdEditCaseExecute(source);
            }
            else if (this.IsRowSelected(source))
            {
                this.CmdViewCaseExecute(source);
            }
        }

        #endregion

        #endregion

        #region "DataErrorInfo"

        /// <summary>
        /// Both overrides return an empty string, which reports no error for the object or for any
        /// property.
        /// </summary>
        public override string OnValidateObject() => "";

        public override string OnValidateProperty(string propertyName) => "";

        #endregion

        #region "Functions"

        /// <summary>
        /// The argument is ignored. The method has the CanExecute signature so RelayCommand can use
        /// it directly.
        /// </summary>
        private bool IsRowSelected(object source)
        {
            return this.SearchGroup.SelectedRow != null;
        }

        /// <summary>
        /// As in the sibling overviews, the "Erfasser" role acts on no row of the for-transfer and
        /// archive lists.
        /// </summary>
        private bool IsRowActionAllowed(object source)
        {
            // Without a selected row no row action is allowed, for any role.
            if (this.SearchGroup.SelectedRow == null)
            {
                return false;
            }
            // Example: an "Erfasser" user on the work or locked list may act on the row. On the
            // for-transfer or archive list, every command using this check is disabled.
            return !(MainVM.Instance.IsUserInRole("Erfasser")
                && (this.SearchGroup.SGType == SearchGroupType.ForTransfer || this.SearchGroup.SGType == SearchGroupType.Archive));
        }

        private void ShowList(SearchGroupType searchGroupType, string header)
        {
            // The header is set before the search.
            this.CurrentSearchHeader = header;
            this.SearchGroup.Search(searchGroupType);
            // The commands depend on the list as well as on the selected row.
            this.OnSelectedCaseChanged();
        }

        /// <summary>
        /// Event, der von BraladorSearchCasesVM aus aufgerufen wird, wenn sich die Auswahl im Übersichts-Grid ändert
        /// </summary>
        private void OnSelectedCaseChanged()
        {
            // Lists every command that has a CanExecute; CmdShowCases, CmdNewCase and
            // CmdDblClickSearchResRow have none. A new command with a CanExecute must be added
            // here, or its enabled state will not follow the selection and list.
            foreach (ICommand command in new[] { this.CmdShowCasesForTransfer, this.CmdShowArchiveCases, this.CmdShowLockedCases, this.CmdShowReversedCases,
                this.CmdEditCase, this.CmdViewCase, this.CmdCopyCase, this.CmdDeleteCase, this.CmdLockCase, this.CmdUnlockCase, this.CmdReworkCase,
                this.CmdSendToReg, this.CmdReverseCase, this.CmdPrintCase, this.CmdPrintPassport })
            {
                (command as RelayCommand)?.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Puts a locked or released case back into the work list (state 2, changed).
        /// </summary>
        private void ReturnCaseToWork()
        {
            try
            {
                // The question comes before the read, so cancelling makes no service call.
                if (DialogMessage.Show(Application.Current.MainWindow, Resources.Question_Rework, Resources.Caption_Attention, MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                {
                    return;
                }

                // ChangeState sends the whole case, so it is read first.
                EprdCaseModelClient model = this.ReadCase(this.SearchGroup.SelectedRow.Id);
                if (model == null)
                {
                    return;
                }
                // State 2 belongs to the work list, whose states are given in the comment on
                // CmdShowCases. The case therefore returns there.
                model.State = 2; // state changed
                if (model.ChangeState() < 0)
                {
                    MainModel.Instance.HandleError(Resources.ErrMsg_ChangeCaseState, model.LastErrorMessage, model.LastErrorMessageDetails);
                    return;
                }
                // The list is refreshed only after ChangeState succeeded; a failure is reported
                // and the grid is left unchanged.
                this.SearchGroup.Search();
            }
            catch (Exception ex)
            {
                MainModel.Instance.HandleError("Fehler beim Ändern des Fallstatus.", ex);
            }
        }

        /// <summary>
        /// Zeigt das Bearbeitungsformular für einen Fall an
        /// </summary>
        private void EditCase(EprdCaseEditorVM viewModel, string title)
        {
            // The editor is owned by the main window and gets the mapped case as DataContext.
            EprdCaseEditor editorWnd = new EprdCaseEditor()
            {
                Owner = Application.Current.MainWindow,
                Title = title,
                DataContext = viewModel
            };

            // The list is refreshed only when the editor saved; a saved case is expected in the
            // work list, so the view switches back to it.
            if (editorWnd.ShowDialog() == true)
            {
                // A save from another list, such as an edit from the archive, switches to the work
                // list. The return avoids a second search.
                if (!this.IsWorkActive)
                {
                    this.IsWorkActive = true;
                    // CmdShowCasesExecute searches the work list itself, so no extra Search call
                    // is needed.
                    this.CmdShowCasesExecute(null);
                    return;
                }
                // Already on the work list: refresh it in place.
                this.SearchGroup.Search();
            }
        }

        /// <summary>
        /// Liest einen Fall; null nach einem bereits gemeldeten Fehler.
        /// </summary>
        private EprdCaseModelClient ReadCase(string caseId)
        {
            EprdCaseModelClient model = new EprdCaseModelClient { Id = caseId };
            // Read fills the model in place. Its return value is the only failure signal checked
            // here.
            if (model.Read() < 0)
            {
                MainModel.Instance.HandleError("Fehler beim Lesen eines Falls.", model.LastErrorMessage, model.LastErrorMessageDetails);
                return null;
            }
            return model;
        }

        /// <summary>
        /// Gibt den Namen der Schreibkraft zu der Schreibkraft-ID zurück ("?" wenn unbekannt)
        /// </summary>
        private string GetTypistText(string typistId)
        {
            // Linear search over MainVM.Instance.Typists; the first typist with an equal Id wins.
            TypistModel typist = MainVM.Instance.Typists.FirstOrDefault(x => x.Id == typistId);
            return typist != null ? typist.Name : "?";
        }

        /// <summary>
        /// Maps a stored case into the editor (the editor maps only the other way). Dates use the
        /// formats the editor parses; the surgery codes are set joint, then type, then the
        /// dependent codes, because each setter clears the fields below it.
        /// </summary>
        private EprdCaseEditorVM MapCaseModelToCaseEditorModel(EprdCaseModelClient caseModel)
        {
            // Dates become strings in the two formats above. Codes, flags and the assent values
            // pass through unchanged.
            EprdCaseEditorVM result = new EprdCaseEditorVM()
            {
                Id = caseModel.Id,
                CreatorId = caseModel.FkTypist,
                CreatorDisplayName = this.GetTypistText(caseModel.FkTypist),
                CreationDate = caseModel.CreationTS.ToString(TimeStampFormat),
                // The editor parses ChangeDate on save; a case never changed falls back to its creation.
                ChangeDate = (caseModel.ChangeTS ?? caseModel.CreationTS).ToString(TimeStampFormat),
                ReleaseDate = caseModel.ReleaseTS?.ToString(TimeStampFormat),
                TransferDate = caseModel.TransferTS?.ToString(TimeStampFormat),
                State = caseModel.State,
                SetId = caseModel.SetId,
                Version = caseModel.Version,
                EntryDate = caseModel.EntryDate.ToString(DateFormat),
                KISCaseNr = caseModel.KISCaseNr,
                InsuranceInstitutionNr = caseModel.InsuranceInstitutionNr,
                InsuranceNr = caseModel.InsuranceNr,
                Birthday = caseModel.Birthday.ToString(DateFormat),
                Sex = caseModel.SexCode,
                Height = caseModel.Height?.ToString(),
                Weight = caseModel.Weight?.ToString(),
                AssentReg = caseModel.AssentReg,
                AssentSave = caseModel.AssentSave,
                AssentWarn = caseModel.AssentWarn,
                AssentStat = caseModel.AssentStat,
                Info = caseModel.Info,
                Title = caseModel.Title,
                Name = caseModel.Name,
                FirstName = caseModel.FirstName,
                Street = caseModel.Street,
                Zip = caseModel.Zip,
                Town = caseModel.Town,
                ActiveFlag = caseModel.ActiveFlag,
                Valid = caseModel.Valid,
                Transfered = caseModel.Transfered
            };

            // Surgeries are added in ascending Number order, so index 0 below is the surgery with
            // the lowest number.
            foreach (SurgeryModel surgery in caseModel.Surgeries.OrderBy(x => x.Number))
            {
                // Header is "OP " followed by the number: number 2 gives "OP 2".
                BraladorSurgeryEditorVM surgeryVM = new BraladorSurgeryEditorVM()
                {
                    Id = surgery.Id,
                    Number = surgery.Number,
                    Header = String.Format("OP {0}", surgery.Number),
                    SurgeryDate = surgery.SurgeryDate.ToString(DateFormat),
                    Side = surgery.SideCode,
                    SurgeonTitle = surgery.SurgeonTitle,
                    SurgeonFirstname = surgery.SurgeonFirstname,
                    SurgeonName = surgery.SurgeonName,
                    AsaCode = surgery.AsaCode,
                    QualImpInterventionCode = surgery.QualImpInterventionCode,
                    EndoCertInterventionCode = surgery.EndoCertInterventionCode
                };
                // Order matters: each setter clears the codes below it.
                surgeryVM.Joint = surgery.JointCode;
                surgeryVM.SurgeryType = surgery.SurgeryTypeCode;
                surgeryVM.PreOP = surgery.PreOpCode;
                surgeryVM.ReOPReason = surgery.ReOpCode;
                // The nullable value becomes null or its string form, in the same way as Height
                // and Weight above.
                surgeryVM.TwiceTimeChange = surgery.TwiceTimeChange?.ToString();

                // Articles keep their position order in the editor's collection.
                foreach (SurgeryArticleModel article in surgery.Articles.OrderBy(x => x.PositionNr))
                {
                    surgeryVM.Articles.Add(new EprdSurgeryArticleVM()
                    {
                        Id = article.Id,
                        PositionNr = article.PositionNr,
                        ArticleNr = article.ArticleNr,
                        ArticleTypeCode = article.ArticleTypeCode,
                        ProducerCode = article.ProducerCode,
                        Description = article.Description,
                        Lot = article.Lot,
                        Amount = article.Amount,
                        UnitCode = article.UnitCode,
                        SerialNr = article.SerialNr
                    });
                }

                // When this surgery raises OnActivate, the editor's ActiveOpChanged runs.
                surgeryVM.OnActivate += result.ActiveOpChanged;
                result.Surgeries.Add(surgeryVM);
            }

            // A case without surgeries leaves ActSurgery unset.
            if (result.Surgeries.Any())
            {
                // The first surgery, the one with the lowest number, is preselected and marked
                // active.
                result.ActSurgery = result.Surgeries[0];
                result.ActSurgery.Active = true;
            }

            return result;
        }

        #endregion
    }
}
