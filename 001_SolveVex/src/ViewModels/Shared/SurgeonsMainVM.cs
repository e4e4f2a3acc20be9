/*
 * Lists surgeons page by page through SEARCH_SURGEONS and opens SurgeonEditor for new and edited
 * entries. The service rows are shown as they are. A successful create, update or delete reruns
 * the search on the current page and reloads the surgeon list held by MainVM.Instance. Edit and
 * delete are enabled only while a row is selected.
 */
using EPRDCommon.WPF;
using SolveVex.Models;
using SolveVex.Models.Shared;
using SolveVex.Properties;
using SolveVex.Views.Shared;
using EprdEditServiceContracts.CommandModels;
using System;
using System.Windows;
using System.Windows.Input;
using xprocs;

namespace SolveVex.ViewModels.Shared
{
    /// <summary>
    /// Surgeon administration (Admin or Arzt): paged list of SEARCH_SURGEONS with one name filter
    /// (last or first name), and new, edit and delete through SurgeonEditor.
    /// </summary>
    public class SurgeonsMainVM : PagedSearchVM<SearchSurgeonRowModel, SearchSurgeonRowModel>
    {
        /// <summary>
        /// One name filter only; the unused second and third filter pairs stay null in the search
        /// request.
        /// </summary>
        public SurgeonsMainVM() : base(null, "optName", null, null)
        {
            CmdNewSurgeon = new RelayCommand(CmdNewSurgeonExecute);
            // The can-execute check is re-queried in SelectedRowChanged, so the buttons follow the
            // selection.
            CmdEditSurgeon = new RelayCommand(CmdEditSurgeonExecute, CmdSelectedRowCanExecute);
            CmdDeleteSurgeon = new RelayCommand(CmdDeleteSurgeonExecute, CmdSelectedRowCanExecute);

            // The list is filled once on construction, with whatever filter values the base class
            // starts with.
            Search();
        }

        /// <summary>
        /// Replaces the base check, which relies on SearchFieldList, here null.
        /// </summary>
        public override string OnValidateProperty(string propertyName)
        {
            // The name filter is a text filter with the '*' wildcard.
            if (propertyName == nameof(SearchValue1) && !string.IsNullOrEmpty(SearchValue1?.Trim())
                && !StrFunctions.IsValidWildcardString(SearchValue1.Trim(), '*'))
                return Resources.ErrMsg_InvalidFilterValue;
            return "";
        }

        protected override void SelectedRowChanged()
        {
            (CmdEditSurgeon as RelayCommand)?.RaiseCanExecuteChanged();
            (CmdDeleteSurgeon as RelayCommand)?.RaiseCanExecuteChanged();
        }

        protected override string SearchCommand => "SEARCH_SURGEONS";

        protected override SearchSurgeonRowModel CreateEntry(SearchSurgeonRowModel row, int rowNumber)
        {
            // The service row type is already the grid type, so it is returned unchanged and
            // rowNumber is not used.
            return row;
        }

        // ----------------------------------------------------
        public bool CmdSelectedRowCanExecute(object source)
        {
            return SelectedRow != null;
        }

        // ----------------------------------------------------
        public ICommand CmdNewSurgeon { get; }
        public void CmdNewSurgeonExecute(object source)
        {
            SurgeonEditor editor = new SurgeonEditor()
            {
                Owner = Application.Current.MainWindow,
                Title = Resources.Caption_NewSurgeon,
                DataContext = new SurgeonEditorVM() { InsertMode = true },
            };
            // Only a saved dialog (DialogResult true) triggers the refresh; a cancel leaves the
            // list as it is.
            if (editor.ShowDialog() == true)
                AfterChange();
        }

        // ----------------------------------------------------
        public ICommand CmdEditSurgeon { get; }
        public void CmdEditSurgeonExecute(object source)
        {
            // The row is taken once, so the later steps use the same Id even if the selection
            // changes.
            var item = SelectedRow;
            if (item == null)
                return;

            // The row only supplies the Id; the record is re-read (GET_SURGEON_FOR_ID).
            SurgeonModelClient model = new SurgeonModelClient()
            {
                Id = item.Id,
            };
            // On a read error no dialog is opened.
            if (model.Read() < 0)
            {
                MainModel.Instance.HandleError(model.LastErrorMessage, model.LastErrorMessageDetails);
                return;
            }

            SurgeonEditor editor = new SurgeonEditor()
            {
                Owner = Application.Current.MainWindow,
                Title = Resources.Caption_EditSurgeon,
                DataContext = new SurgeonEditorVM()
                {
                    Id = model.Id,
                    Title = model.Title,
                    FirstName = model.Firstname,
                    LastName = model.Name,
                },
            };
            // The dialog model gets the stored Id and InsertMode stays false, so OK updates this
            // surgeon.
            if (editor.ShowDialog() == true)
                AfterChange();
        }

        // ----------------------------------------------------
        public ICommand CmdDeleteSurgeon { get; }
        public void CmdDeleteSurgeonExecute(object source)
        {
            var item = SelectedRow;
            if (item == null)
                return;

            // Anything other than Yes aborts before the service is called.
            if (DialogMessage.Show(Application.Current.MainWindow, Resources.Question_DeleteSurgeon, Resources.Caption_Attention,
                    MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                return;

            SurgeonModelClient model = new SurgeonModelClient()
            {
                Id = item.Id,
            };
            // A failed delete skips the refresh.
            if (model.Delete() < 0)
            {
                MainModel.Instance.HandleError(model.LastErrorMessage, model.LastErrorMessageDetails);
                return;
            }
            AfterChange();
        }

        /// <summary>
        /// Reloads the list and the surgeons of the surgery editor after a saved or deleted
        /// surgeon.
        /// </summary>
        private void AfterChange()
        {
            // Search is called directly, without the IsValid check StartSearch makes, and keeps
            // the current page.
            Search();
            // A failure while reloading MainVM's surgeons is reported separately and does not undo
            // the list refresh that has already run.
            try
            {
                MainVM.Instance.GetSurgeons();
            }
            catch (Exception ex)
            {
                MainModel.Instance.HandleError("Fehler beim Abruf von Operateuren!", ex);
            }
        }
    }
}
