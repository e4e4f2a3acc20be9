/*
 * Lists users page by page through the base search class with the request "SEARCH_USERS", filtered
 * by one name value that must be a valid '*' wildcard pattern. New opens the UserEditor dialog
 * empty in insert mode. Edit first loads the stored record by user name and copies it, roles
 * included, into a UserEditorVM. Delete asks for confirmation and then calls the client directly.
 * Edit and delete are enabled only while a row is selected, and their CanExecute is re-raised on
 * each selection change; after a confirmed dialog or a successful delete, AfterChange reloads the
 * list and the cached typists.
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
    /// User administration (Admin only): paged list of SEARCH_USERS with one name filter (display
    /// or user name), and new, edit and delete through UserEditor.
    /// </summary>
    public class UsersMainVM : PagedSearchVM<SearchUserRowModel, SearchUserRowModel>
    {
        /// <summary>
        /// One name filter only; the unused second and third filter pairs stay null in the search
        /// request.
        /// </summary>
        public UsersMainVM() : base(null, "optName", null, null)
        {
            CmdNewUser = new RelayCommand(CmdNewUserExecute);
            // Edit and delete share one CanExecute, so both stay disabled until a row is selected.
            CmdEditUser = new RelayCommand(CmdEditUserExecute, CmdSelectedRowCanExecute);
            CmdDeleteUser = new RelayCommand(CmdDeleteUserExecute, CmdSelectedRowCanExecute);

            // The first page is loaded at construction, so the page opens with results already
            // listed.
            Search();
        }

        /// <summary>
        /// Only a non-blank name filter is checked, and only after trimming; a blank or
        /// whitespace-only value passes.
        /// </summary>
        public override string OnValidateProperty(string propertyName)
        {
            // The name filter is a text filter with the '*' wildcard.
            if (propertyName == nameof(SearchValue1) && !string.IsNullOrEmpty(SearchValue1?.Trim())
                && !StrFunctions.IsValidWildcardString(SearchValue1.Trim(), '*'))
                return Resources.ErrMsg_InvalidFilterValue;
            return "";
        }

        /// <summary>
        /// Without this the edit and delete buttons would keep the enabled state of the previous
        /// selection.
        /// </summary>
        protected override void SelectedRowChanged()
        {
            (CmdEditUser as RelayCommand)?.RaiseCanExecuteChanged();
            (CmdDeleteUser as RelayCommand)?.RaiseCanExecuteChanged();
        }

        protected override string SearchCommand => "SEARCH_USERS";

        protected override SearchUserRowModel CreateEntry(SearchUserRowModel row, int rowNumber)
        {
            // Search rows serve as grid entries unchanged, and the row number is not used.
            return row;
        }

        // ----------------------------------------------------
        public bool CmdSelectedRowCanExecute(object source)
        {
            return SelectedRow != null;
        }

        // ----------------------------------------------------
        public ICommand CmdNewUser { get; }
        public void CmdNewUserExecute(object source)
        {
            UserEditor editor = new UserEditor()
            {
                Owner = Application.Current.MainWindow,
                Title = Resources.Caption_NewUser,
                DataContext = new UserEditorVM() { InsertMode = true },
            };
            // A cancelled or closed dialog returns false or null, so only an explicit true reloads
            // the list.
            if (editor.ShowDialog() == true)
                AfterChange();
        }

        // ----------------------------------------------------
        public ICommand CmdEditUser { get; }
        public void CmdEditUserExecute(object source)
        {
            try
            {
                var item = SelectedRow;
                if (item == null)
                    return;

                // The stored record is read by user name (GET_USER_FOR_USERNAME).
                TypistModelClient model = new TypistModelClient()
                {
                    User = item.UserName,
                };
                // A negative result means the read failed; the client's error text and details are
                // shown and no editor opens.
                if (model.Read() < 0)
                {
                    MainModel.Instance.HandleError(model.LastErrorMessage, model.LastErrorMessageDetails);
                    return;
                }

                UserEditorVM editorVM = new UserEditorVM()
                {
                    Id = model.Id,
                    DisplayName = model.Name,
                    UserName = model.User,
                    Locked = model.Locked,
                    StoredPassword = model.Password,
                };
                // Each role offered by the editor is ticked only when its Code is a key in the
                // stored RoleCodes.
                foreach (UserRoleItem role in editorVM.Roles)
                    role.IsSelected = model.RoleCodes.ContainsKey(role.Code);

                UserEditor editor = new UserEditor()
                {
                    Owner = Application.Current.MainWindow,
                    Title = Resources.Caption_EditUser,
                    DataContext = editorVM,
                };
                if (editor.ShowDialog() == true)
                    AfterChange();
            }
            catch (Exception ex)
            {
                MainModel.Instance.HandleError("Fehler beim Abruf eines Benutzers!", ex);
            }
        }

        // ----------------------------------------------------
        public ICommand CmdDeleteUser { get; }
        public void CmdDeleteUserExecute(object source)
        {
            try
            {
                var item = SelectedRow;
                if (item == null)
                    return;

                // Any answer but Yes leaves the user untouched, including Esc, which a YesNo box
                // answers with No.
                if (DialogMessage.Show(Application.Current.MainWindow, Resources.Question_DeleteUser, Resources.Caption_Attention,
                        MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                    return;

                // The service locks a user who is still in use instead of deleting him.
                TypistModelClient model = new TypistModelClient()
                {
                    Id = item.Id,
                };
                // On a negative result the error is shown and AfterChange is skipped, so the list
                // still shows the row.
                if (model.Delete() < 0)
                {
                    MainModel.Instance.HandleError(model.LastErrorMessage, model.LastErrorMessageDetails);
                    return;
                }
                AfterChange();
            }
            catch (Exception ex)
            {
                MainModel.Instance.HandleError("Fehler beim Löschen eines Benutzers!", ex);
            }
        }

        /// <summary>
        /// Reloads the list and the cached typists after a saved or deleted user.
        /// </summary>
        private void AfterChange()
        {
            // The list is reloaded first; a failure in the typist refresh below is reported
            // separately by its own catch.
            Search();
            try
            {
                // MainModel is refreshed before MainVM fetches the typists; keep this order when
                // changing the refresh.
                MainModel.Instance.UpdateTypists();
                MainVM.Instance.GetTypists();
            }
            catch (Exception ex)
            {
                MainModel.Instance.HandleError("Fehler beim Abruf von Erfassern!", ex);
            }
        }
    }
}
