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
    /// Surgeon administration (Admin or Arzt): paged list of SEARCH_SURGEONS with one name filter
    /// (last or first name), and new, edit and delete through SurgeonEditor.
    /// </summary>
    public class SurgeonsMainVM : SearchGroupBaseVM
    {
        private SearchSurgeonRowModel _selectedRow;
        public SearchSurgeonRowModel SelectedRow
        {
            get { return _selectedRow; }
            set
            {
                if (_selectedRow == value) return;
                _selectedRow = value;
                RaisePropertyChanged(nameof(SelectedRow));
                (CmdEditSurgeon as RelayCommand)?.RaiseCanExecuteChanged();
                (CmdDeleteSurgeon as RelayCommand)?.RaiseCanExecuteChanged();
            }
        }

        public SurgeonsMainVM() : base("optName")
        {
            CmdStartSearch = new RelayCommand(CmdStartSearchExecute);
            CmdSearchFirst = new RelayCommand(CmdSearchFirstExecute);
            CmdSearchPrior = new RelayCommand(CmdSearchPriorExecute);
            CmdSearchNext = new RelayCommand(CmdSearchNextExecute);
            CmdSearchLast = new RelayCommand(CmdSearchLastExecute);
            CmdNewSurgeon = new RelayCommand(CmdNewSurgeonExecute);
            CmdEditSurgeon = new RelayCommand(CmdEditSurgeonExecute, CmdSelectedRowCanExecute);
            CmdDeleteSurgeon = new RelayCommand(CmdDeleteSurgeonExecute, CmdSelectedRowCanExecute);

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
                JsonResult jrslt = EprdEditServiceHelper.ExecuteCommand(new JsonCommand("SEARCH_SURGEONS", 1)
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

                var surgeons = new ObservableCollection<object>();
                if (!string.IsNullOrEmpty(jrslt.Param))
                {
                    SearchResultModel<SearchSurgeonRowModel> result = JsonConvert.DeserializeObject<SearchResultModel<SearchSurgeonRowModel>>(jrslt.Param);
                    FilteredRowsCount = result.FilteredRowsCount;
                    MaxPage = FilteredRowsCount / MaxRowsPerPage;
                    if ((FilteredRowsCount % MaxRowsPerPage) > 0) MaxPage++;
                    foreach (SearchSurgeonRowModel row in result.Rows)
                        surgeons.Add(row);
                }
                SearchResult = surgeons;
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
        public ICommand CmdNewSurgeon { get; }
        public void CmdNewSurgeonExecute(object source)
        {
            SurgeonEditor editor = new SurgeonEditor()
            {
                Owner = Application.Current.MainWindow,
                Title = Resources.Caption_NewSurgeon,
                DataContext = new SurgeonEditorVM() { InsertMode = true },
            };
            if (editor.ShowDialog() == true)
                AfterChange();
        }

        // ----------------------------------------------------
        public ICommand CmdEditSurgeon { get; }
        public void CmdEditSurgeonExecute(object source)
        {
            var item = SelectedRow;
            if (item == null)
                return;

            // The row only supplies the Id; the record is re-read (GET_SURGEON_FOR_ID).
            SurgeonModelClient model = new SurgeonModelClient()
            {
                Id = item.Id,
            };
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

            if (DialogMessage.Show(Application.Current.MainWindow, Resources.Question_DeleteSurgeon, Resources.Caption_Attention,
                    MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                return;

            SurgeonModelClient model = new SurgeonModelClient()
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

        /// <summary>
        /// Reloads the list and the surgeons of the surgery editor after a saved or deleted
        /// surgeon.
        /// </summary>
        private void AfterChange()
        {
            Search();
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
