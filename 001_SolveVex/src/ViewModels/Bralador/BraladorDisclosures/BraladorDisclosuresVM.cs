/*
 * Drives the WPF disclosure overview. A search group lists disclosures in one of several lists
 * (work, for transfer, archive), and this view model holds the header text, the grid page and the
 * commands. Selection changes from the search group tell the row-dependent commands to re-check
 * whether they are enabled. Create and edit open a modal editor, and a confirmed editor refreshes
 * the list. Delete, printing the handout and sending to the register each take the Id of the
 * selected row, work through an EprdDisModelClient, and report failures through its
 * LastErrorMessage and LastErrorMessageDetails.
 */
namespace SolveVex.ViewModels.Bralador.BraladorDisclosures
{
    using EPRDCommon.WPF;
    using SolveVex.Models;
    using SolveVex.Models.Bralador.EprdDisclosures;
    using SolveVex.Properties;
    using SolveVex.ViewModels.Shared;
    using SolveVex.Views.Eprd.EprdDisclosures;
    using SolveVex.Views.Shared;
    using EprdEditServiceContracts;
    using EprdEditServiceContracts.CommandModels;
    using EprdEditServiceContracts.SelectionModels;
    using Svg2Xaml;
    using System;
    using System.Diagnostics;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Resources;
    using System.Xaml;
    using xprocs;

    /// <summary>
    /// ViewModel für BraladorDisclosures
    /// </summary>
    public class BraladorDisclosuresVM : ViewModelBase
    {
        #region ViewModel properties

        /// <summary>
        /// Filled lazily by the Logo getter. While it is null, every read of Logo tries the
        /// resource load again.
        /// </summary>
        private System.Windows.Media.DrawingImage _logo = null;
        /// <summary>
        /// Renders the SVG logo from the application resources into a DrawingImage once and caches
        /// it. If the resource stream is null, the getter returns null and tries again on the next
        /// read.
        /// </summary>
        public System.Windows.Media.DrawingImage Logo
        {
            get
            {
                if (this._logo == null)
                {
                    StreamResourceInfo info = System.Windows.Application.GetResourceStream(new Uri("pack://application:,,,/Resources/BRALADOR_Logo.svg", UriKind.RelativeOrAbsolute));
                    if (info != null)
                    {
                        // Disposes the resource stream once SvgReader has read it, so the cached
                        // DrawingImage does not hold the stream open.
                        using (info.Stream)
                        {
                            this._logo = SvgReader.Load(info.Stream);
                        }
                    }
                }

                return this._logo;
            }
        }

        private string _currentSearchHeader;
        /// <summary>
        /// Title above the result grid. Each show command sets it before it runs its search.
        /// </summary>
        public string CurrentSearchHeader
        {
            get { return _currentSearchHeader; }
            set
            {
                // Unlike the flag properties below, there is no equality check, so assigning the
                // same text still raises PropertyChanged.
                _currentSearchHeader = value;
                RaisePropertyChanged("CurrentSearchHeader");
            }
        }

        private Page _activeGridPage;
        /// <summary>
        /// Holds the page that shows the search results. The constructor sets it to a
        /// BraladorSearchDisclosuresPage whose DataContext is this view model.
        /// </summary>
        public Page ActiveGridPage
        {
            get { return _activeGridPage; }
            set
            {
                _activeGridPage = value;
                RaisePropertyChanged("ActiveGridPage");
            }
        }

        /// <summary>
        /// Starts true because the constructor opens the work list. EditDisclosure reads it to
        /// decide whether to switch back to that list.
        /// </summary>
        private bool _isWorkActive = true;
        public bool IsWorkActive
        {
            get { return _isWorkActive; }
            set
            {
                // Skipping equal values keeps bindings from being notified when nothing changed.
                // The other flag properties below do the same.
                if (_isWorkActive == value)
                {
                    return;
                }

                _isWorkActive = value;
                RaisePropertyChanged("IsWorkActive");
            }
        }

        private bool _isForTransferActive = false;
        public bool IsForTransferActive
        {
            get { return _isForTransferActive; }
            set
            {
                if (_isForTransferActive == value)
                {
                    return;
                }

                _isForTransferActive = value;
                RaisePropertyChanged("IsForTransferActive");
            }
        }

        private bool _isArchiveActive = false;
        public bool IsArchiveActive
        {
            get { return _isArchiveActive; }
            set
            {
                if (_isArchiveActive == value)
                {
                    return;
                }

                _isArchiveActive = value;
                RaisePropertyChanged("IsArchiveActive");
            }
        }

        private bool _isLockedActive = false;
        public bool IsLockedActive
        {
            get { return _isLockedActive; }
            set
            {
                if (_isLockedActive == value)
                {
                    return;
                }

                _isLockedActive = value;
                RaisePropertyChanged("IsLockedActive");
            }
        }

        private bool _isReversedActive = false;
        public bool IsReversedActive
        {
            get { return _isReversedActive; }
            set
            {
                if (_isReversedActive == value)
                {
                    return;
                }

                _isReversedActive = value;
                RaisePropertyChanged("IsReversedActive");
            }
        }

        private BraladorSearchDisclosuresVM _searchGroup;
        /// <summary>
        /// Owns the search, the current list type (SGType) and the selected row. The can-execute
        /// checks and the execute methods read all three from here.
        /// </summary>
        public BraladorSearchDisclosuresVM SearchGroup
        {
            get { return _searchGroup; }
            set
            {
                _searchGroup = value;
                RaisePropertyChanged("SearchGroup");
            }
        }
        #endregion

        /// <summary>
        /// Initialisiert eine neue Instanz von BraladorDisclosuresVM.
        /// </summary>
        public BraladorDisclosuresVM()
        {
            // init search group
            this.SearchGroup = new BraladorSearchDisclosuresVM("optNamePat", "optPatVersNr", "optAuftragsNr");
            // The handler uses null-conditional calls on the commands. The event is wired before
            // the commands are created, so a selection change that fires this early is tolerated.
            this.SearchGroup.OnSelectedRowChanged += this.OnSelectedDisclosureChanged;

            // init search result grid
            this.ActiveGridPage = new BraladorSearchDisclosuresPage { DataContext = this };

            // init commands
            this.CmdShowDisclosures = new RelayCommand(this.CmdShowDisclosuresExecute);
            // Only commands that depend on the selection or the user's role get a can-execute
            // method. OnSelectedDisclosureChanged requeries exactly these six.
            this.CmdShowDisclosuresForTransfer = new RelayCommand(this.CmdShowDisclosuresForTransferExecute, this.CmdShowDisclosuresForTransferCanExecute);
            this.CmdShowArchiveDisclosures = new RelayCommand(this.CmdShowArchiveDisclosuresExecute, this.CmdShowArchiveDisclosuresCanExecute);
            // New, show-work-list and double-click have no can-execute method, so they are always
            // enabled.
            this.CmdNewDisclosure = new RelayCommand(this.CmdNewDisclosureExecute);
            this.CmdEditDisclosure = new RelayCommand(this.CmdEditDisclosureExecute, this.CmdEditDisclosureCanExecute);
            this.CmdDeleteDisclosure = new RelayCommand(this.CmdDeleteDisclosureExecute, this.CmdDeleteDisclosureCanExecute);
            this.CmdPrintHandout = new RelayCommand(this.CmdPrintHandoutExecute, this.CmdPrintHandoutCanExecute);
            this.CmdSendToReg = new RelayCommand(this.CmdSendToRegExecute, this.CmdSendToRegCanExecute);
            this.CmdDblClickSearchResRow = new RelayCommand(this.CmdDblClickSearchResRowExecute);

            // Runs last because it needs SearchGroup, and the header it sets must be shown on the
            // first screen. Without it the grid would start empty.
            this.CmdShowDisclosuresExecute(this);

        }

        #region commands

        #region CmdShowDisclosures

        /// <summary>
        /// Gets the command <see cref="CmdShowDisclosures"/>.
        /// </summary>
        public ICommand CmdShowDisclosures { get; }

        /// <summary>
        /// execute method for <see cref="CmdShowDisclosures"/>.
        /// </summary>
        /// <param name="source">Object that raises the command.</param>
        public void CmdShowDisclosuresExecute(object source)
        {
            // Source is ignored. The constructor passes this and EditDisclosure passes null.
            this.CurrentSearchHeader = "Übersicht Selbstauskünfte";
            // SGType follows the list searched here. The edit and print commands later read it to
            // decide what is allowed.
            this.SearchGroup.Search(SearchGroupType.Work);
        }
        #endregion

        #region CmdShowDisclosuresForTransfer

        /// <summary>
        /// Gets the command <see cref="CmdShowDisclosuresForTransfer"/>.
        /// </summary>
        public ICommand CmdShowDisclosuresForTransfer { get; }

        /// <summary>
        /// execute method for <see cref="CmdShowDisclosuresForTransfer"/>.
        /// </summary>
        /// <param name="source">Object that raises the command.</param>
        public void CmdShowDisclosuresForTransferExecute(object source)
        {
            this.CurrentSearchHeader = "Übersicht zur Übertragung";
            // Switches the search group to the for-transfer list. While it is shown, users in role
            // "Erfasser" cannot edit or print.
            this.SearchGroup.Search(SearchGroupType.ForTransfer);
        }

        /// <summary>
        /// canExecute method for <see cref="CmdShowDisclosuresForTransfer"/>.
        /// </summary>
        /// <param name="source">Object that raises the command.</param>
        /// <returns>true if command can be executed, otherwise false.</returns>
        public bool CmdShowDisclosuresForTransferCanExecute(object source)
        {
            // Same rule as the archive and the revocations' for-transfer list.
            return !MainVM.Instance.IsUserInRole("Aufnehmender");
        }
        #endregion

        #region CmdShowArchiveDisclosures

        /// <summary>
        /// Gets the command <see cref="CmdShowArchiveDisclosures"/>.
        /// </summary>
        public ICommand CmdShowArchiveDisclosures { get; }

        /// <summary>
        /// execute method for <see cref="CmdShowArchiveDisclosures"/>.
        /// </summary>
        /// <param name="source">Object that raises the command.</param>
        public void CmdShowArchiveDisclosuresExecute(object source)
        {
            this.CurrentSearchHeader = Resources.Caption_OverviewArchivDisclosures;
            this.SearchGroup.Search(SearchGroupType.Archive);
        }

        /// <summary>
        /// canExecute method for <see cref="CmdShowArchiveDisclosures"/>.
        /// </summary>
        /// <param name="source">Object that raises the command.</param>
        /// <returns>true if command can be executed, otherwise false.</returns>
        public bool CmdShowArchiveDisclosuresCanExecute(object source)
        {
            // Users in role "Aufnehmender" cannot open the archive list, just as they cannot open
            // the for-transfer list.
            return !MainVM.Instance.IsUserInRole("Aufnehmender");
        }
        #endregion
        #region CmdNewDisclosure

        /// <summary>
        /// Gets the command <see cref="CmdNewDisclosure"/>.
        /// </summary>
        public ICommand CmdNewDisclosure { get; }

        /// <summary>
        /// execute method for <see cref="CmdNewDisclosure"/>.
        /// </summary>
        /// <param name="source">Object that raises the command.</param>
        public void CmdNewDisclosureExecute(object source)
        {
            try
            {
                // Creation and change time come from one captured timestamp, so the two strings
                // are equal. The format is day.month.four-digit year, then 24-hour
                // hours:minutes:seconds, the same format MapDisclosureDataToDisclosureEditorModel
                // uses.
                var now = DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss");

                // Id 0 with InsertMode true marks an unsaved record. State 1 is the value set for
                // new records, while editing sets 2. The creator is the logged-in user, not a
                // typist lookup.
                var viewModel = new BraladorDisclosureEditorVM
                {
                    Id = 0,
                    InsertMode = true,
                    State = 1,
                    CreatorId = MainVM.Instance.UserId,
                    CreatorDisplayName = MainVM.Instance.UserDisplayName,
                    CreationDate = now,
                    ChangeDate = now
                };

                // Shared with editing. The dialog title and the list refresh after saving are
                // decided there.
                this.EditDisclosure(viewModel);
            }
            catch (Exception ex)
            {
                // Catches exceptions from building the view model and from the modal editor, so a
                // failure is reported instead of ending the command.
                MainModel.Instance.HandleError("Fehler beim Anlegen einer Selbstauskunft.", ex);
            }
        }
        #endregion

        #region CmdEditDisclosure

        /// <summary>
        /// Gets the command <see cref="CmdEditDisclosure"/>.
        /// </summary>
        public ICommand CmdEditDisclosure { get; }

        /// <summary>
        /// canExecute method for <see cref="CmdEditDisclosure"/>.
        /// </summary>
        /// <param name="source">Object that raises the command.</param>
        /// <returns>true if command can be executed, otherwise false.</returns>
        public bool CmdEditDisclosureCanExecute(object source)
        {
            // With no selection there is nothing to load.
            if (this.SearchGroup.SelectedRow == null)
            {
                return false;
            }

            // Users in role "Erfasser" cannot edit from the for-transfer or archive lists. Other
            // roles pass this check in any list, but the execute method acts only on the work
            // list.
            if (MainVM.Instance.IsUserInRole("Erfasser"))
            {
                if (this.SearchGroup.SGType == SearchGroupType.ForTransfer || this.SearchGroup.SGType == SearchGroupType.Archive)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// execute method for <see cref="CmdEditDisclosure"/>.
        /// </summary>
        /// <param name="source">Object that raises the command.</param>
        public void CmdEditDisclosureExecute(object source)
        {
            try
            {
                // Read once into a local so the null check and the Id use the same row.
                var selectedRow = this.SearchGroup.SelectedRow;
                // Outside the work list the command does nothing, even when it is enabled.
                if (selectedRow != null && this.SearchGroup.SGType == SearchGroupType.Work)
                {
                    var viewModel = this.GetViewModelForDisclosure(selectedRow.Id);
                    // GetViewModelForDisclosure has already reported the read error when it
                    // returns null, so this only returns.
                    if (viewModel == null)
                    {
                        return;
                    }

                    viewModel.InsertMode = false;
                    // Overrides the State that was mapped from the stored record with 2, the value
                    // set for editing, while new records get 1.
                    viewModel.State = 2;

                    this.EditDisclosure(viewModel);
                }
            }
            catch (Exception ex)
            {
                MainModel.Instance.HandleError("Fehler beim Bearbeiten einer Selbstauskunft.", ex);
            }
        }
        #endregion

        #region CmdDeleteDisclosure

        /// <summary>
        /// Gets the command <see cref="CmdDeleteDisclosure"/>.
        /// </summary>
        public ICommand CmdDeleteDisclosure { get; }

        /// <summary>
        /// canExecute method for <see cref="CmdDeleteDisclosure"/>.
        /// </summary>
        /// <param name="source">Object that raises the command.</param>
        /// <returns>true if command can be executed, otherwise false.</returns>
        public bool CmdDeleteDisclosureCanExecute(object source)
        {
            // Deleting needs only a selection. There is no role or list-type check, unlike edit
            // and print.
            if (this.SearchGroup.SelectedRow != null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// execute method for <see cref="CmdDeleteDisclosure"/>.
        /// </summary>
        /// <param name="source">Object that raises the command.</param>
        public void CmdDeleteDisclosureExecute(object source)
        {
            try
            {
                if (this.SearchGroup.SelectedRow != null)
                {
                    // Confirmation dialog owned by the main window. ShowDialog returns a nullable
                    // bool, so the != true test treats both No and a closed dialog as cancel.
                    var dlg = new DialogMessage(System.Windows.Application.Current.MainWindow, Resources.Question_Delete, Resources.Caption_Attention, System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Asterisk);
                    if (dlg.ShowDialog() != true)
                    {
                        return;
                    }

                    // Only the Id is set before Delete. A negative return code means the service
                    // failed, and its messages are in LastErrorMessage and
                    // LastErrorMessageDetails.
                    var disModel = new EprdDisModelClient() { Id = this.SearchGroup.SelectedRow.Id };
                    if (disModel.Delete() < 0)
                    {
                        MainModel.Instance.HandleError(Resources.ErrMsg_DeleteDisclosure, disModel.LastErrorMessage, disModel.LastErrorMessageDetails);
                        return;
                    }

                    // The list is refreshed only after a successful delete, so the deleted row
                    // disappears and the selection is cleared through the search group.
                    this.SearchGroup.Search();
                }
            }
            catch (Exception ex)
            {
                // Uses the overload that takes message text rather than the exception object, with
                // the text taken from GetExceptionText.
                MainModel.Instance.HandleError(Resources.ErrMsg_DeleteDisclosure, ex.GetExceptionText());
            }
        }
        #endregion

        #region CmdPrintHandout

        /// <summary>
        /// Gets the command <see cref="CmdPrintHandout"/>.
        /// </summary>
        public ICommand CmdPrintHandout { get; }

        /// <summary>
        /// canExecute method for <see cref="CmdPrintHandout"/>.
        /// </summary>
        /// <param name="source">Object that raises the command.</param>
        /// <returns>true if command can be executed, otherwise false.</returns>
        public bool CmdPrintHandoutCanExecute(object source)
        {
            // Same rule as editing: a selection is needed, and users in role "Erfasser" are
            // blocked in the for-transfer and archive lists.
            if (this.SearchGroup.SelectedRow == null)
            {
                return false;
            }

            if (MainVM.Instance.IsUserInRole("Erfasser"))
            {
                if (this.SearchGroup.SGType == SearchGroupType.ForTransfer || this.SearchGroup.SGType == SearchGroupType.Archive)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// execute method for <see cref="CmdPrintHandout"/>.
        /// </summary>
        /// <param name="source">Object that raises the command.</param>
        public void CmdPrintHandoutExecute(object source)
        {
            try
            {
                SearchDisclosuresOverviewResultEntry selectedRow = this.SearchGroup.SelectedRow;
                // Printing acts only on the archive list. Elsewhere the command is a no-op, even
                // when it is enabled.
                if (selectedRow != null && this.SearchGroup.SGType == SearchGroupType.Archive)
                {
                    // Reads the full record by Id, because the handout needs the request number,
                    // insurance number, birthday and name lines.
                    var disModel = new EprdDisModelClient { Id = selectedRow.Id };
                    if (disModel.Read() < 0)
                    {
                        MainModel.Instance.HandleError("Fehler beim Lesen einer Selbstauskunft.", disModel.LastErrorMessage, disModel.LastErrorMessageDetails);
                        return;
                    }

                    // Fills the handout template with the record's values and opens the print
                    // dialog.
                    this.ShowRtfForPrint(disModel);
                }
            }
            catch (Exception ex)
            {
                MainModel.Instance.HandleError("Fehler beim Drucken einer Selbstauskunfts-Anfrage.", ex);
            }
        }
        #endregion

        #region CmdSendToReg

        /// <summary>
        /// Gets the command <see cref="CmdSendToReg"/>.
        /// </summary>
        public ICommand CmdSendToReg { get; }

        /// <summary>
        /// canExecute method for <see cref="CmdSendToReg"/>.
        /// </summary>
        /// <param name="source">Object that raises the command.</param>
        /// <returns>true if command can be executed, otherwise false.</returns>
        public bool CmdSendToRegCanExecute(object source)
        {
            // Only a selected row is sent.
            if (this.SearchGroup.SelectedRow == null)
            {
                // Besides a selection, sending needs role "Admin" or "Arzt". The list type is not
                // checked.
                return false;
            }

            return MainVM.Instance.IsUserInRole("Admin") || MainVM.Instance.IsUserInRole("Arzt");
        }

        /// <summary>
        /// execute method for <see cref="CmdSendToReg"/>.
        /// </summary>
        /// <param name="source">Object that raises the command.</param>
        public void CmdSendToRegExecute(object source)
        {
            try
            {
                if (this.SearchGroup.SelectedRow == null)
                {
                    return;
                }

                // Only the Id travels; the service sends the stored request and keeps the order
                // number the registry returns.
                var disModel = new EprdDisModelClient { Id = this.SearchGroup.SelectedRow.Id };
                // A negative code marks failure, and then RequestNr is not read.
                int rc = disModel.SendToReg();
                if (rc < 0)
                {
                    // The registry's errors are in the details; they are shown as they are.
                    Trace.WriteLine(AppFunctions.GetTraceMessage("ERROR", disModel.LastErrorMessage + "\r\n" + disModel.LastErrorMessageDetails));
                    // Shown as a warning to the user as well as traced, so the user can act on the
                    // register's reply.
                    DialogMessage.Show(System.Windows.Application.Current.MainWindow, disModel.LastErrorMessage + "\r\n" + disModel.LastErrorMessageDetails,
                        Resources.Caption_SendToReg, MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                else if (disModel.Read() < 0)
                {
                    MainModel.Instance.HandleError("Fehler beim Lesen einer Selbstauskunft.", disModel.LastErrorMessage, disModel.LastErrorMessageDetails);
                }
                else
                {
                    // The order number is read back, so the user sees it at once.
                    DialogMessage.Show(System.Windows.Application.Current.MainWindow,
                        "Die Selbstauskunft wurde an das Register übermittelt.\r\n" + Resources.Caption_RequestNr + ": " + disModel.RequestNr,
                        Resources.Caption_SendToReg, MessageBoxButton.OK, MessageBoxImage.Information);
                }

                // The list shows the state the service stored after the send.
                this.SearchGroup.Search();
            }
            catch (Exception ex)
            {
                // Catches exceptions from the send, the read or the search, so the command never
                // ends in an unhandled exception.
                MainModel.Instance.HandleError("Fehler beim Melden einer Selbstauskunft.", ex);
            }
        }
        #endregion

        #region CmdDblClickSearchResRow

        /// <summary>
        /// Gets the command <see cref="CmdDblClickSearchResRow"/>.
        /// </summary>
        public ICommand CmdDblClickSearchResRow { get; }

        /// <summary>
        /// execute method for <see cref="CmdDblClickSearchResRow"/>.
        /// </summary>
        /// <param name="source">Object that raises the command.</param>
        public void CmdDblClickSearchResRowExecute(object source)
        {
            // Double-clicking calls the execute method directly and bypasses
            // CmdEditDisclosureCanExecute. Only the work-list check inside the execute method
            // applies, so double-clicks in other lists do nothing.
            if (this.SearchGroup.SelectedRow != null)
            {
                this.CmdEditDisclosureExecute(source);
            }
        }
        #endregion

        #endregion

        #region validation

        /// <summary>
        /// Returns an empty message for the object. This view model defines no validation rules of
        /// its own.
        /// </summary>
        public override string OnValidateObject()
        {
            return "";
        }

        /// <summary>
        /// Also returns an empty message for every property name.
        /// </summary>
        public override string OnValidateProperty(string propertyName)
        {
            return "";
        }
        #endregion

        #region private methods
        /// <summary>
        /// Raised by the search group when the selected row changes. It re-queries the six commands
        /// whose enabled state depends on the selection, the list type or the role, so bound
        /// buttons update.
        /// </summary>
        private void OnSelectedDisclosureChanged()
        {
            (this.CmdShowDisclosuresForTransfer as RelayCommand)?.RaiseCanExecuteChanged();
            (this.CmdShowArchiveDisclosures as RelayCommand)?.RaiseCanExecuteChanged();
            (this.CmdEditDisclosure as RelayCommand)?.RaiseCanExecuteChanged();
            (this.CmdDeleteDisclosure as RelayCommand)?.RaiseCanExecuteChanged();
            (this.CmdPrintHandout as RelayCommand)?.RaiseCanExecuteChanged();
            (this.CmdSendToReg as RelayCommand)?.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Opens the editor modally over the main window with the given view model. The title is
        /// the create caption when InsertMode is true, and the edit caption otherwise.
        /// </summary>
        private void EditDisclosure(BraladorDisclosureEditorVM viewModel)
        {
            var editorView = new BraladorDisclosureEditor
            {
                Owner = System.Windows.Application.Current.MainWindow,
                Title = Resources.Caption_EditDisclosure,
                DataContext = viewModel
            };


            if (viewModel.InsertMode)
            {
                editorView.Title = Resources.Caption_CreateDisclosure;
            }

            // Refreshes only when the editor returns true. A cancelled or closed editor leaves the
            // list as it was.
            if (editorView.ShowDialog() == true)
            {
                // After a save the user always ends up on the work list. If another list was
                // shown, the flag is set and the work list is searched under its header. Otherwise
                // the current search is run again.
                if (!this.IsWorkActive)
                {
                    this.IsWorkActive = true;
                    this.CmdShowDisclosuresExecute(null);
                }
                else
                {
                    this.SearchGroup.Search();
                }
            }
        }
        #endregion

        /// <summary>
        /// Maps a typist Id to a display name through MainVM.Instance.Typists. With duplicates, the
        /// first match wins. If there is no match, it returns "?" rather than null, so the editor
        /// always has text.
        /// </summary>
        private string GetTypistText(string typistId)
        {
            TypistModel[] typists = MainVM.Instance.Typists.Where(x => x.Id == typistId).ToArray();
            if (typists.Any())
            {
                return typists.First().Name;
            }
            return "?";
        }

        /// <summary>
        /// Copies a stored record into a fresh editor view model. Dates become strings in the
        /// editor's format: day.month.four-digit year, plus 24-hour time for the timestamps.
        /// </summary>
        private BraladorDisclosureEditorVM MapDisclosureDataToDisclosureEditorModel(EprdDisModelClient disModel)
        {
            // The creator comes from the typist foreign key, and its display name from the typist
            // lookup, not from the current user.
            var disVm =
                new BraladorDisclosureEditorVM
                {
                    Id = disModel.Id,
                    CreatorId = disModel.FkTypist,
                    CreatorDisplayName = this.GetTypistText(disModel.FkTypist),
                };
            // CreationTS and Birthday are formatted without a null check, while the change,
            // release and transfer timestamps use ?. and stay null when the record has none.
            disVm.CreationDate = disModel.CreationTS.ToString("dd.MM.yyyy HH:mm:ss");
            disVm.ChangeDate = disModel.ChangeTS?.ToString("dd.MM.yyyy HH:mm:ss");
            disVm.ReleaseDate = disModel.ReleaseTS?.ToString("dd.MM.yyyy HH:mm:ss");
            disVm.TransferDate = disModel.TransferTS?.ToString("dd.MM.yyyy HH:mm:ss");
            disVm.State = disModel.State;
            disVm.NamePat = disModel.NamePat;
            disVm.InsuranceNr = disModel.InsuranceNr;
            disVm.Birthday = disModel.Birthday.ToString("dd.MM.yyyy");
            disVm.Sex = disModel.SexCode;
            disVm.RequestNr = disModel.RequestNr;

            return disVm;
        }

        /// <summary>
        /// Loads one disclosure by Id. On a negative read code it reports the error itself and
        /// returns null, so callers only check for null.
        /// </summary>
        private BraladorDisclosureEditorVM GetViewModelForDisclosure(int disclosureId)
        {
            try
            {
                var disModel = new EprdDisModelClient() { Id = disclosureId };
                if (disModel.Read() < 0)
                {
                    MainModel.Instance.HandleError("Fehler beim Lesen einer Selbstauskunft.", disModel.LastErrorMessage, disModel.LastErrorMessageDetails);
                    return null;
                }

                return this.MapDisclosureDataToDisclosureEditorModel(disModel);
            }
            catch (Exception ex)
            {
                // Wraps any exception with the Id in its message and rethrows after tracing it.
                // For Id 42 the message is "Fehler in GetViewModelForDisclosure (42)".
                // CmdEditDisclosureExecute catches it and reports it through HandleError.
                var curMessage = $"Fehler in GetViewModelForDisclosure ({disclosureId})";
                Trace.WriteLine(AppFunctions.GetTraceMessage("ERROR", curMessage + "\r\n" + ex.GetExceptionText()));
                throw new Exception(curMessage, ex);
            }
        }

        /// <summary>
        /// Builds the handout by text substitution into a XAML template, parses it into a
        /// FlowDocument and prints it after the user confirms the print dialog.
        /// </summary>
        private void ShowRtfForPrint(EprdDisModelClient model)
        {
            // load xaml template file
            string xamlTemplate;
            // The template is stored as plain text in the application resources and is read whole
            // into one string.
            using (var reader = new System.IO.StreamReader(System.Windows.Application.GetResourceStream(new Uri("Resources/templates/DisclosureHandoutTemplate.txt", UriKind.Relative)).Stream))
            {
                xamlTemplate = reader.ReadToEnd();
            }
            // Text values go through EscapeXmlText, so characters such as & or < in a value are
            // turned into entities and cannot break the XAML markup before parsing.
            xamlTemplate = xamlTemplate.Replace("[auftragsnr]", EscapeXmlText(model.RequestNr));
            xamlTemplate = xamlTemplate.Replace("[versnr]", EscapeXmlText(model.InsuranceNr));
            // The birthday needs no escaping: its format yields only digits and dots.
            xamlTemplate = xamlTemplate.Replace("[gebdatum]", model.Birthday.ToString("dd.MM.yyyy"));
            // The name field holds several lines. CRLF is first normalised to LF, so both line
            // endings split the same way.
            var addressLines = model.NamePat.Replace("\r\n", "\n").Split('\n');
            // Fills up to five address placeholders, and missing lines become empty. "A\r\nB"
            // gives ["A", "B"], so adressdaten1 is A, adressdaten2 is B, and 3 to 5 are empty.
            // Lines after the fifth are not printed.
            xamlTemplate = xamlTemplate.Replace("[adressdaten1]", addressLines.Length > 0 ? EscapeXmlText(addressLines[0]) : "");
            xamlTemplate = xamlTemplate.Replace("[adressdaten2]", addressLines.Length > 1 ? EscapeXmlText(addressLines[1]) : "");
            xamlTemplate = xamlTemplate.Replace("[adressdaten3]", addressLines.Length > 2 ? EscapeXmlText(addressLines[2]) : "");
            xamlTemplate = xamlTemplate.Replace("[adressdaten4]", addressLines.Length > 3 ? EscapeXmlText(addressLines[3]) : "");
            xamlTemplate = xamlTemplate.Replace("[adressdaten5]", addressLines.Length > 4 ? EscapeXmlText(addressLines[4]) : "");

            // The as cast yields null if the template's root element is not a FlowDocument.
            var fd = System.Xaml.XamlServices.Parse(xamlTemplate) as FlowDocument;

            var margins = new Thickness(NumFunctions.PxFromCm(1.5), NumFunctions.PxFromCm(1), NumFunctions.PxFromCm(1), NumFunctions.PxFromCm(2));
            var printDialog = new PrintDialog();
            // Printing happens only when the print dialog returns true. Cancelling does nothing.
            if (printDialog.ShowDialog() == true)
            {
                // Prints through the document's paginator, and the string names the print job.
                printDialog.PrintDocument(((IDocumentPaginatorSource)fd).DocumentPaginator, "Drucke Handout für Selbstauskunft");
            }
        }

        /// <summary>
        /// Escapes XML special characters with SecurityElement.Escape. A null value comes back as
        /// null from that call and is turned into an empty string, so a missing field leaves its
        /// placeholder blank.
        /// </summary>
        private static string EscapeXmlText(string value)
        {
            return System.Security.SecurityElement.Escape(value) ?? "";
        }
    }
}
