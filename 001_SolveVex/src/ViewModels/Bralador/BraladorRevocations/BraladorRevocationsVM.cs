/*
 * Runs a revocation overview screen. The constructor builds the search view model, binds a search
 * page to this object, wires the relay commands and runs the work search at once. Commands act on
 * SearchGroup.SelectedRow and SearchGroup.SGType, and reach the service through an
 * EprdRevocModelClient that carries only the row Id. After a successful create, edit, delete or
 * send, the list is searched again so it shows what the service stored. Creating and editing both
 * go through EditRevocation, a modal editor window bound to a BraladorRevocationEditorVM. Command
 * handlers catch their own exceptions and report them through MainModel.Instance.HandleError.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Resources;
using SolveVex.Models;
using SolveVex.Models.Bralador.EprdRevocations;
using SolveVex.Properties;
using SolveVex.Views;
using SolveVex.Views.Eprd.EprdRevocations;
using SolveVex.Views.Shared;
using EPRDCommon.WPF;
using EprdEditServiceContracts.CommandModels;
using Svg2Xaml;
using System.Linq;
using xprocs;

namespace SolveVex.ViewModels.Bralador.BraladorRevocations
{
    public class BraladorRevocationsVM : ViewModelBase
    {

        #region "Attribute"

        /// <summary>
        /// Stays null until Logo is first read, and stays null if the resource stream is not found,
        /// so the lookup then repeats on every read.
        /// </summary>
        private DrawingImage _logo;
        private string _currentSearchHeader;
        private Page _activeGridPage;
        private BraladorSearchRevocationsVM _searchGroup;
        /// <summary>
        /// These flags start false, while _isWorkActive below starts true to match the work search
        /// the constructor runs.
        /// </summary>
        private bool _isForTransferActive;
        private bool _isArchiveActive;
        private bool _isLockedActive;
        private bool _isReversedActive;

        #endregion

        #region "Konstruktor"

        public BraladorRevocationsVM()
        {
            // SearchGroup has to exist before the page and the commands are set up, because the
            // last constructor step calls SearchGroup.Search. The option names are passed on as
            // they stand. The event subscription on the next line keeps the toolbar's enabled
            // state in step with the grid selection.
            this.SearchGroup = new BraladorSearchRevocationsVM("optPatVersNr", "optPatKK", "optGebDatum");
            this.SearchGroup.OnSelectedRowChanged += OnSelectedRevocationChanged;

            // The page's DataContext is this view model, not the search view model.
            this.ActiveGridPage = new BraladorSearchRevocationsPage() { DataContext = this };
            this.CmdShowRevocations = new RelayCommand(CmdShowRevocationsExecute);

            // The transfer and archive views get a role-based CanExecute, while the plain overview
            // command above has none and is always enabled.
            this.CmdShowRevocationsForTransfer = new RelayCommand(
                CmdShowRevocationsForTransferExecute, // execute
                CmdShowRevocationsForTransferCanExecute); // can execute

            this.CmdShowArchiveRevocations = new RelayCommand(
                CmdShowArchiveRevocationsExecute,       // execute
                CmdShowArchiveRevocationsCanExecute);   // can execute


            // Widerrufe-Toolbar
            this.CmdNewRevocation = new RelayCommand(this.CmdNewRevocationExecute); // execute
            // Edit, delete and send depend on a selected row. Their CanExecute handlers are
            // re-queried by OnSelectedRevocationChanged whenever the selection moves.
            this.CmdEditRevocation = new RelayCommand(
                this.CmdEditRevocationExecute,  // execute
                this.CmdEditRevocationCanExecute);   // can execute
            this.CmdDeleteRevocation = new RelayCommand(
                this.CmdDeleteRevocationExecute, // execute
                this.CmdDeleteRevocationCanExecute); // can execute
            this.CmdSendToReg = new RelayCommand(
                this.CmdSendToRegExecute, // execute
                this.CmdSendToRegCanExecute); // can execute
            
            // DoubleCLick
            this.CmdDblClickSearchResRow = new RelayCommand(
                this.CmdDblClickSearchResRowExecute); // execute


            // Fills the grid with the work view during construction, so the page has rows when it
            // first shows; the source argument is not used by the handler.
            CmdShowRevocationsExecute(this);
        }

        #endregion

        #region "Properties"

        /// <summary>
        /// Built lazily from an SVG in the application's resources and converted to a DrawingImage
        /// by SvgReader. No change notification is raised, because the value only appears on the
        /// first get.
        /// </summary>
        public DrawingImage Logo
        {
            get
            {
                if (this._logo == null)
                {
                    StreamResourceInfo resourceInfo = Application.GetResourceStream(new Uri("pack://application:,,,/Resources/BRALADOR_Logo.svg", UriKind.RelativeOrAbsolute));
                    if (resourceInfo != null)
                    {
                        // The using disposes the resource stream once the SVG has been read.
                        using (resourceInfo.Stream)
                        {
                            this._logo = SvgReader.Load(resourceInfo.Stream);
                        }
                    }
                }
                return this._logo;
            }
        }

        /// <summary>
        /// Unlike the flags further down, this setter and the next two raise PropertyChanged on
        /// every set, even when the value is unchanged.
        /// </summary>
        public string CurrentSearchHeader 
        { 
            get => this._currentSearchHeader; 
            set 
            {
                this._currentSearchHeader = value;
                this.RaisePropertyChanged("CurrentSearchHeader");
            } 
        }

        public Page ActiveGridPage 
        { 
            get => this._activeGridPage; 
            set
            {
                this._activeGridPage = value;
                this.RaisePropertyChanged("ActiveGridPage");
            }    
        }

        /// <summary>
        /// The selection handler is attached in the constructor to the instance set there. An
        /// instance assigned later through this setter carries no such subscription.
        /// </summary>
        public BraladorSearchRevocationsVM SearchGroup 
        { 
            get => this._searchGroup; 
            set
            {
                this._searchGroup = value;
                this.RaisePropertyChanged("SearchGroup");
            }    
        }

        /// <summary>
        /// EditRevocation reads this flag to decide between switching back to the work view and
        /// simply searching again.
        /// </summary>
        private bool _isWorkActive = true;
        public bool IsWorkActive 
        { 
            get => this._isWorkActive; 
            set
            {
                // Skips the notification when the value is unchanged, so bindings are not
                // refreshed needlessly.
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
        public ICommand CmdShowRevocations { get; }
        public void CmdShowRevocationsExecute(object source)
        {
            // Sets the header before searching, so the caption already matches while the Work
            // search runs.
            this.CurrentSearchHeader = "Übersicht Widerrufe";
            this.SearchGroup.Search(SearchGroupType.Work);
        }

        // Zur Übertragung
        public ICommand CmdShowRevocationsForTransfer { get; }
        public void CmdShowRevocationsForTransferExecute(object source)
        {
            CurrentSearchHeader = "Übersicht zur Übertragung";
            SearchGroup.Search(SearchGroupType.ForTransfer);
        }
        /// <summary>
        /// The only rule is role-based: users in the "Aufnehmender" role cannot open the transfer
        /// view. The selection plays no part here, even though selection changes re-query it.
        /// </summary>
        public Boolean CmdShowRevocationsForTransferCanExecute(object source) 
        {
            return !MainVM.Instance.IsUserInRole("Aufnehmender");
        }

        // Archiv
        public ICommand CmdShowArchiveRevocations { get; }
        public void CmdShowArchiveRevocationsExecute(object source)
        {
            // The header comes from resources here, while the other two views use literal text.
            CurrentSearchHeader = Resources.Caption_OverviewArchivRevocations;
            this.SearchGroup.Search(SearchGroupType.Archive);
        }
        public bool CmdShowArchiveRevocationsCanExecute(object source)
        {
            return !MainVM.Instance.IsUserInRole("Aufnehmender");
        }

        #region "Widerrufe-Commands"

        // Neu
        public ICommand CmdNewRevocation { get; }
        public void CmdNewRevocationExecute(object source)
        {
            try
            {
                // Formatted as day.month.year with a 24-hour time. This is the same pattern
                // MapRevocationDataToRevocationEditorModel uses for stored timestamps.
                string tsCreationDate = DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss");
                // The Id is a fresh GUID made on the client. State 1 together with InsertMode
                // marks the record as new for the editor.
                BraladorRevocationEditorVM editorModel = new BraladorRevocationEditorVM()
                {
                    Id = Guid.NewGuid().ToString(),
                    InsertMode = true,
                    State = 1, // state new
                    CreatorId = MainVM.Instance.UserId,
                    CreatorDisplayName = MainVM.Instance.UserDisplayName,
                    CreationDate = tsCreationDate,
                };
                // The model is built before the question is asked; answering No simply discards
                // it, and nothing reaches the service.
                if (DialogMessage.Show(Application.Current.MainWindow, Resources.Info_CreateRevocation, Resources.Caption_Attention, MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.No)
                {
                    return;
                }
                EditRevocation(editorModel);
            }
            catch(Exception ex)
            {
                MainModel.Instance.HandleError("Fehler beim Anlegen eines Widerrufs.", ex);
            }
        }
        
        // Bearbeiten
        public ICommand CmdEditRevocation { get; }
        public Boolean CmdEditRevocationCanExecute(object source) 
        {
            // With no row selected, edit is disabled for every role.
            if (SearchGroup.SelectedRow == null)
            {
                return false;
            }
            // The "Erfasser" role loses edit in the transfer and archive views; other roles keep
            // it enabled there. The execute handler still does nothing outside the Work view.
            if (MainVM.Instance.IsUserInRole("Erfasser"))
            {
                if(SearchGroup.SGType == SearchGroupType.ForTransfer || SearchGroup.SGType == SearchGroupType.Archive)
                {
                    return false;
                }
            }
            return true;
        }
        public void CmdEditRevocationExecute(object source)
        {
            try
            {
                SearchRevocationsOverviewResultEntry selectedRow = this.SearchGroup.SelectedRow;
                if (selectedRow != null)
                {
                    // Only the Work view opens the editor. In the transfer and archive lists this
                    // returns silently even when the command is enabled.
                    if (SearchGroup.SGType != SearchGroupType.Work)
                    {
                        return;
                    }

                    // Reloads the record from the service rather than using the grid row. A null
                    // result means the read failed and the error has already been shown.
                    BraladorRevocationEditorVM editorModel = GetViewModelForRevocation(selectedRow.Id);
                    if (editorModel == null)
                    {
                        return;
                    }

                    // Overwrites whatever state was loaded with 2, so saving from this editor
                    // marks the record as changed.
                    editorModel.InsertMode = false;
                    editorModel.State = 2; // state changed
                    EditRevocation(editorModel);
                }
            }
            catch(Exception ex)
            {
                MainModel.Instance.HandleError("Fehler beim Bearbeiten eines Widerrufs.", ex);
            }
        }

        // Löschen
        public ICommand CmdDeleteRevocation { get; }
        /// <summary>
        /// Delete depends only on the selection, with no role or view check.
        /// </summary>
        public bool CmdDeleteRevocationCanExecute(object source)
        {
            if (this.SearchGroup.SelectedRow != null)
            {
                return true;
            }

            return false;
        }
        public void CmdDeleteRevocationExecute(object source)
        {
            try
            {
                if (this.SearchGroup.SelectedRow != null)
                {
                    // Uses the instance ShowDialog, which returns a nullable bool. Only an
                    // explicit true goes on to delete; closing the dialog counts as no.
                    if (new DialogMessage(Application.Current.MainWindow, Resources.Question_Delete, Resources.Caption_Attention, MessageBoxButton.YesNo, MessageBoxImage.Asterisk).ShowDialog() == true)
                    {
                        EprdRevocModelClient model = new EprdRevocModelClient { Id = this.SearchGroup.SelectedRow.Id };
                        // A negative return means failure. The error is reported and the list is
                        // left unrefreshed.
                        if (model.Delete() < 0)
                        {
                            MainModel.Instance.HandleError(Resources.ErrMsg_DeleteRevocation, model.LastErrorMessage, model.LastErrorMessageDetails);
                            return;
                        }
                        // Re-runs the search with the parameterless call, as after an edit or a
                        // send, rather than naming a view type.
                        this.SearchGroup.Search();
                    }
                }
            }
            catch(Exception ex)
            {
                MainModel.Instance.HandleError("Fehler beim Löschen eines Widerrufs.", ex);
            }
        }

        // Cockpit - Melden
        public ICommand CmdSendToReg { get; }
        public bool CmdSendToRegCanExecute(object source)
        {
            // Only the "Admin" and "Arzt" roles may report to the registry, and only a selected row
            // is sent.
            if (this.SearchGroup.SelectedRow == null)
            {
                return false;
            }
            return MainVM.Instance.IsUserInRole("Admin") || MainVM.Instance.IsUserInRole("Arzt");
        }
        public void CmdSendToRegExecute(object source)
        {
            try
            {
                if (this.SearchGroup.SelectedRow == null)
                {
                    return;
                }

                // Only the Id travels; the service sends the stored revocation.
                EprdRevocModelClient model = new EprdRevocModelClient { Id = this.SearchGroup.SelectedRow.Id };
                // Any value of zero or more counts as success. The list is searched again after
                // both outcomes.
                int rc = model.SendToReg();
                if (rc < 0)
                {
                    // SendToReg gives -1 for a registry warning (Status 1) as for an error; the
                    // registry's text is in the details either way, so it is shown as it is.
                    System.Diagnostics.Trace.WriteLine(AppFunctions.GetTraceMessage("WARN", model.LastErrorMessage + "\r\n" + model.LastErrorMessageDetails));
                    // The same message-plus-details text, joined by a line break, goes both to the
                    // trace as WARN and to the warning dialog.
                    DialogMessage.Show(Application.Current.MainWindow, model.LastErrorMessage + "\r\n" + model.LastErrorMessageDetails,
                        Resources.Caption_SendToReg, MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                else
                {
                    DialogMessage.Show(Application.Current.MainWindow, "Der Widerruf wurde an das Register übermittelt.",
                        Resources.Caption_SendToReg, MessageBoxButton.OK, MessageBoxImage.Information);
                }

                // The list shows the state the service stored after the send.
                this.SearchGroup.Search();
            }
            catch (Exception ex)
            {
                MainModel.Instance.HandleError("Fehler beim Melden eines Widerrufs.", ex);
            }
        }

        // Doppelklick auf Ergebnis-Zeile
        public ICommand CmdDblClickSearchResRow { get; }
        /// <summary>
        /// Forwards to the edit handler only when a row is selected. Because that handler also
        /// requires the Work view, a double-click in the transfer or archive list opens nothing.
        /// </summary>
        public void CmdDblClickSearchResRowExecute(object source)
        {
            if (this.SearchGroup.SelectedRow != null)
            {
                CmdEditRevocationExecute(source);
            }
        }

        #endregion

        #endregion

        #region "DataErrorInfo"

        /// <summary>
        /// Both validation hooks return the same empty string whatever they are asked, so no
        /// validation message ever comes from this class.
        /// </summary>
        public override string OnValidateObject() => "";

        public override string OnValidateProperty(string propertyName) => "";

        #endregion

        #region "Functions"

        /// <summary>
        /// Event, der von BraladorSearchRevocationsVM aus aufgerufen wird, wenn sich die Auswahl in Übersichts-Grid ändert
        /// </summary>
        private void OnSelectedRevocationChanged()
        {
            (CmdShowRevocationsForTransfer as RelayCommand)?.RaiseCanExecuteChanged();
            (CmdShowArchiveRevocations as RelayCommand)?.RaiseCanExecuteChanged();
            (CmdEditRevocation as RelayCommand)?.RaiseCanExecuteChanged();
            (CmdDeleteRevocation as RelayCommand)?.RaiseCanExecuteChanged();
            (CmdSendToReg as RelayCommand)?.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Zeigt das Bearbeitungsformular für einen Widerruf an
        /// </summary>
        /// <param name="viewModel">View-Model des Widerrufs</param>
        private void EditRevocation(BraladorRevocationEditorVM viewModel)
        {
            // The editor is modal and owned by the main window, and binds directly to the passed
            // view model. The edit title set here is replaced below for new records.
            BraladorRevocationEditor editorWnd = new BraladorRevocationEditor()
            {
                Owner = Application.Current.MainWindow,
                Title = Resources.Caption_EditRevocation,
                DataContext = viewModel
            };

            if (viewModel.InsertMode)
            {
                editorWnd.Title = Resources.Caption_CreateRevocation;
            }

            // Only a true dialog result triggers a refresh; cancelling or closing leaves the list
            // as it was.
            if (editorWnd.ShowDialog() == true)
            {
                // When the work flag is off, the flag is set and the full work search runs, which
                // also resets the header. The early return avoids a second search.
                if (!this.IsWorkActive)
                {
                    this.IsWorkActive = true;
                    this.CmdShowRevocationsExecute(null);
                    return;
                }

                this.SearchGroup.Search();
            }
        }

        /// <summary>
        /// Gibt den Text des Schreibkraft-Kürzels zu der Schreibkraft-ID zurück
        /// </summary>
        /// <param name="typistId">ID der Schreibkraft</param>
        /// <returns>Text des Schreibkraft-Kürzels</returns>
        private string GetTypistText(string typistId)
        {
            // Filters every typist whose Id equals the given one and takes the first match's Name.
            // With no match, for example an Id unknown to MainVM.Instance.Typists, the result is
            // "?".
            var typists = MainVM.Instance.Typists.Where(x => x.Id == typistId).ToArray();
            if (typists.Any())
            {
                return typists.First().Name;
            }
            else
            {
                return "?";
            }
        }

        /// <summary>
        /// Copies the service record into a fresh editor view model. CreatorId comes from FkTypist,
        /// and the display name is resolved through GetTypistText. The three nullable timestamps
        /// become null strings when unset, and Birthday keeps only the date part. InsertMode and
        /// State are left for the caller to adjust.
        /// </summary>
        private BraladorRevocationEditorVM MapRevocationDataToRevocationEditorModel(EprdRevocModelClient revocationModel)
        {
            BraladorRevocationEditorVM result = new BraladorRevocationEditorVM()
            {
                Id = revocationModel.Id,
                CreatorId = revocationModel.FkTypist,
                CreatorDisplayName = GetTypistText(revocationModel.FkTypist),
                CreationDate = revocationModel.CreationTS.ToString("dd.MM.yyyy HH:mm:ss"),
                ChangeDate = revocationModel.ChangeTS?.ToString("dd.MM.yyyy HH:mm:ss"),
                ReleaseDate = revocationModel.ReleaseTS?.ToString("dd.MM.yyyy HH:mm:ss"),
                TransferDate = revocationModel.TransferTS?.ToString("dd.MM.yyyy HH:mm:ss"),
                State = revocationModel.State,

                InsuranceInstitutionNr = revocationModel.InsuranceInstitutionNr,
                InsuranceNr = revocationModel.InsuranceNr,
                Birthday = revocationModel.Birthday.ToString("dd.MM.yyyy"),
                Sex = revocationModel.SexCode,
                AssentReg = revocationModel.AssentReg,
                AssentWarn = revocationModel.AssentWarn,
                AssentSave = revocationModel.AssentSave,
                AssentStat = revocationModel.AssentStat,
            };

            return result;
        }

        /// <summary>
        /// Lädt die Daten zum gewählten Datensatz und bereitet das View-Model für die Anzeige im Bearbeitungs-Panel vor
        /// </summary>
        /// <param name="revocationId">ID des Widerrufs</param>
        private BraladorRevocationEditorVM GetViewModelForRevocation(string revocationId)
        {
            try
            {
                EprdRevocModelClient model = new EprdRevocModelClient { Id = revocationId };
                // A negative Read result is reported right here and turned into null, so the
                // caller only has to check for null.
                if (model.Read() < 0)
                {
                    MainModel.Instance.HandleError("Fehler beim Lesen eines Widerrufs.", model.LastErrorMessage, model.LastErrorMessageDetails);
                    return null;
                }

                return MapRevocationDataToRevocationEditorModel(model);
            }
            catch (Exception ex)
            {
                // On an exception the revocation Id goes into the trace line and the wrapping
                // exception. The throw is caught by CmdEditRevocationExecute, which reports it
                // through HandleError.
                var exceptionMsg = $"Fehler in GetViewModelForRevocation ({revocationId})";
                System.Diagnostics.Trace.WriteLine(AppFunctions.GetTraceMessage("ERROR", exceptionMsg + "\r\n" + AppFunctions.GetExceptionText(ex)));
                throw new Exception(exceptionMsg, ex);
            }
        }
        #endregion


    }
}
