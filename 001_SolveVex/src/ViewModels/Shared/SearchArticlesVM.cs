using EPRDCommon.WPF;
using SolveVex.Helper;
using SolveVex.Models;
using SolveVex.Properties;
using SolveVex.Views.Shared;
using EprdEditServiceContracts;
using EprdEditServiceContracts.CommandModels;
using EprdEditServiceContracts.SearchFieldLists;
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using xprocs;

namespace SolveVex.ViewModels.Shared
{
    /// <summary>
    /// Search panel of the internal article catalogue: three filter pairs, paging and the result
    /// rows of SEARCH_INTERNAL_ARTICLES.
    /// </summary>
    public class SearchArticlesVM : SearchGroupBaseVM
    {
        private SearchArticlesOverviewResultEntry _selectedRow;
        public SearchArticlesOverviewResultEntry SelectedRow
        {
            get { return _selectedRow; }
            set
            {
                if (_selectedRow == value) return;

                _selectedRow = value;
                RaisePropertyChanged(nameof(SelectedRow));
                OnSelectedRowChanged?.Invoke();
            }
        }

        public event Action OnSelectedRowChanged;

        public SearchArticlesVM(string searchField1 = "", string searchField2 = "", string searchField3 = "") : base(searchField1, searchField2, searchField3)
        {
            SearchFieldList = new ArticleSearchFilterFields();
            CmdStartSearch = new RelayCommand(CmdStartSearchExecute);
            CmdSearchFirst = new RelayCommand(CmdSearchFirstExecute);
            CmdSearchPrior = new RelayCommand(CmdSearchPriorExecute);
            CmdSearchNext = new RelayCommand(CmdSearchNextExecute);
            CmdSearchLast = new RelayCommand(CmdSearchLastExecute);
        }

        private string CheckSearchFieldValue(string optValue, string fieldValue)
        {
            fieldValue = fieldValue?.Trim();
            if (string.IsNullOrEmpty(fieldValue))
                return "";

            // The article filters are text filters; only their wildcard syntax is checked.
            SearchFilterFieldModel field = SearchFieldList.FirstOrDefault(x => x.FilterName == optValue);
            if (field != null && field.FilterType == SearchFilterType.String && !StrFunctions.IsValidWildcardString(fieldValue, '*'))
                return Resources.ErrMsg_InvalidFilterValue;
            return "";
        }

        public override string OnValidateProperty(string propertyName)
        {
            switch (propertyName)
            {
                case nameof(SearchValue1):
                    return CheckSearchFieldValue(SearchField1, SearchValue1);
                case nameof(SearchValue2):
                    return CheckSearchFieldValue(SearchField2, SearchValue2);
                case nameof(SearchValue3):
                    return CheckSearchFieldValue(SearchField3, SearchValue3);
                default:
                    return "";
            }
        }

        #region commands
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
                    SearchField2 = SearchField2,
                    SearchValue2 = SearchValue2,
                    SearchField3 = SearchField3,
                    SearchValue3 = SearchValue3,
                    MaxRowsPerPage = MaxRowsPerPage,
                    SelectPage = SelectPage
                };
                JsonCommand cmd = new JsonCommand("SEARCH_INTERNAL_ARTICLES", 1)
                {
                    Param = JsonConvert.SerializeObject(search)
                };

                JsonResult jrslt = EprdEditServiceHelper.ExecuteCommand(cmd);
                if (jrslt.Status != 0)
                {
                    string msg = "Bei der Suche ist ein Fehler aufgetreten.\r\n";
                    Trace.WriteLine(AppFunctions.GetTraceMessage("ERROR", msg + jrslt.Message + "\r\n" + jrslt.Details));
                    new DialogMessage(Application.Current.MainWindow, jrslt.Message, "Fehler", MessageBoxButton.OK, MessageBoxImage.Error).ShowDialog();
                    return false;
                }

                var articleOverview = new ObservableCollection<object>();
                if (!string.IsNullOrEmpty(jrslt.Param))
                {
                    SearchResultModel<SearchIntArticleRowModel> result = JsonConvert.DeserializeObject<SearchResultModel<SearchIntArticleRowModel>>(jrslt.Param);

                    FilteredRowsCount = result.FilteredRowsCount;
                    MaxPage = FilteredRowsCount / MaxRowsPerPage;
                    if ((FilteredRowsCount % MaxRowsPerPage) > 0) MaxPage++;

                    // Row numbers continue across pages.
                    int rwIndex = MaxRowsPerPage * (SelectPage - 1);
                    foreach (SearchIntArticleRowModel row in result.Rows)
                    {
                        rwIndex++;
                        articleOverview.Add(new SearchArticlesOverviewResultEntry
                        {
                            Indicator = rwIndex.ToString(),
                            Id = row.Id,
                            PrimArticleNr = row.PrimArticleNr,
                            ArticleTypeCode = row.ArticleTypeCode,
                            ArticleType = row.ArticleType,
                            ProducerCode = row.ProducerCode,
                            Producer = row.Producer,
                            Description = row.Description,
                        });
                    }
                }

                SearchResult = articleOverview;
                return true;
            }
            catch (Exception ex)
            {
                MainModel.Instance.HandleError("Bei der Suche ist ein Fehler aufgetreten.", ex);
            }

            return false;
        }
    }
}
