using EPRDCommon.WPF;
using SolveVex.Helper;
using SolveVex.Models;
using SolveVex.Models.Shared;
using SolveVex.Properties;
using SolveVex.Views.Shared;
using EprdEditServiceContracts;
using EprdEditServiceContracts.CommandModels;
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using xprocs;

namespace SolveVex.ViewModels.Shared
{
    /// <summary>
    /// User administration (Admin only): paged list of SEARCH_USERS with one name filter (display
    /// or user name), and new, edit and delete through UserEditor.
    /// </summary>
    public class UsersMainVM : SearchGroupBaseVM
    {
        private SearchUserRowModel _selectedRow;
        public SearchUserRowModel SelectedRow
        {
            get { return _selectedRow; }
            set
            {
                if (_selectedRow == value) return;
                _selectedRow = value;
                RaisePropertyChanged(nameof(SelectedRow));
                (CmdEditUser as RelayCommand)?.RaiseCanExecuteChanged();
                (CmdDeleteUser as RelayCommand)?.RaiseCanExecuteChanged();
            }
        }

        public UsersMainVM() : base("optName")
        {
            CmdStartSearch = new RelayCommand(CmdStartSearchExecute);
            CmdSearchFirst = new RelayCommand(CmdSearchFirstExecute);
            CmdSearchPrior = new RelayCommand(CmdSearchPriorExecute);
            CmdSearchNext = new RelayCommand(CmdSearchNextExecute);
            CmdSearchLast = new RelayCommand(CmdSearchLastExecute);
            CmdNewUser = new RelayCommand(CmdNewUserExecute);
            CmdEditUser = new RelayCommand(CmdEditUserExecute, CmdSelectedRowCanExecute);
            CmdDeleteUser = new RelayCommand(CmdDeleteUserExecute, CmdSelectedRowCanExecute);

            Search();
        }

        public override string OnValidateProperty(string propertyName)
        {
            // The name filter is a text filter with the '*' wildcard.
            if (propertyName == nameof(SearchValue1) && !string.IsNullOrEmpty(SearchValue1?.Trim())
                && !StrFunctions.IsValidWildcardString(SearchValue1.Trim(), '*'))
                return Resources.ErrMsg_InvalidFilterValue;
            return "";
        }

        #region search commands
        public ICommand CmdStartSearch { get; }
        public void CmdStartSearchExecute(object param)
        {
            SelectPage = 1;
            StartSearch();
        }

        private void StartSearch()
        {
            if (IsValid()) Search();
        }

        public ICommand CmdSearchFirst { get; }
        public void CmdSearchFirstExecute(object param)
        {
            if (SelectPage != 1)
            {
                SelectPage = 1;
                StartSearch();
            }
        }
        public ICommand CmdSearchPrior { get; }
        public void CmdSearchPriorExecute(object param)
        {
            if (SelectPage > 1)
            {
                SelectPage--;
                StartSearch();
            }
        }
        public ICommand CmdSearchNext { get; }
        public void CmdSearchNextExecute(object param)
        {
            if (SelectPage < MaxPage)
            {
                SelectPage++;
                StartSearch();
            }
        }
        public ICommand CmdSearchLast { get; }
        public void CmdSearchLastExecute(object param)
        {
            if (SelectPage != MaxPage)
            {
                SelectPage = MaxPage;
                StartSearch();
            }
        }
        #endregion

        public override bool Search()
        {
            try
            {
                SearchModel search = new SearchModel
                {
                    SearchField1 = SearchField1,
                    SearchValue1 = SearchValue1,
                    MaxRowsPerPage = MaxRowsPerPage,
                    SelectPage = SelectPage
                };
                JsonResult jrslt = EprdEditServiceHelper.ExecuteCommand(new JsonCommand("SEARCH_USERS", 1)
                {
                    Param = JsonConvert.SerializeObject(search)
                });
                if (jrslt.Status != 0)
                {
                    string msg = "Bei der Suche ist ein Fehler aufgetreten.\r\n";
                    Trace.WriteLine(AppFunctions.GetTraceMessage("ERROR", msg + jrslt.Message + "\r\n" + jrslt.Details));
                    new DialogMessage(Application.Current.MainWindow, jrslt.Message, "Fehler", MessageBoxButton.OK, MessageBoxImage.Error).ShowDialog();
                    return false;
                }

                var users = new ObservableCollection<object>();
                if (!string.IsNullOrEmpty(jrslt.Param))
                {
                    SearchResultModel<SearchUserRowModel> result = JsonConvert.DeserializeObject<SearchResultModel<SearchUserRowModel>>(jrslt.Param);
                    FilteredRowsCount = result.FilteredRowsCount;
                    MaxPage = FilteredRowsCount / MaxRowsPerPage;
                    if ((FilteredRowsCount % MaxRowsPerPage) > 0) MaxPage++;
                    foreach (SearchUserRowModel row in result.Rows)
                        users.Add(row);
                }
                SearchResult = users;
                return true;
            }
            catch (Exception ex)
            {
                MainModel.Instance.HandleError("Bei der Suche ist ein Fehler aufgetreten.", ex);
            }
            return false;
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

                if (DialogMessage.Show(Application.Current.MainWindow, Resources.Question_DeleteUser, Resources.Caption_Attention,
                        MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                    return;

                // The service locks a user who is still in use instead of deleting him.
                TypistModelClient model = new TypistModelClient()
                {
                    Id = item.Id,
                };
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
            Search();
            try
            {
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
