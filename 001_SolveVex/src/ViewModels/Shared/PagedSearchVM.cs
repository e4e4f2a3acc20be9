/*
 * Runs paged searches against the edit service and turns the answers into grid rows. The filter
 * pairs held by the base class and the current page are packed into a SearchModel and sent under
 * the subclass's command name. Each answer resets FilteredRowsCount, MaxPage and SearchResult, and
 * CreateEntry turns each row into a grid entry. The paging commands move SelectPage within
 * 1..MaxPage and search again only when every filter value passes validation. Changes of the
 * selected row are passed to the subclass hook.
 */
using EPRDCommon.WPF;
using SolveVex.Helper;
using SolveVex.Models;
using SolveVex.Properties;
using SolveVex.Views.Shared;
using EprdEditServiceContracts;
using EprdEditServiceContracts.CommandModels;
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
    /// Paged search panel with up to three filter pairs: the selected row, the paging commands,
    /// the filter value check and the service call. Subclasses name the search command and turn
    /// each service row (TRow) into a grid row (TEntry).
    /// </summary>
    public abstract class PagedSearchVM<TRow, TEntry> : SearchGroupBaseVM where TEntry : class
    {
        private TEntry _selectedRow;
        public TEntry SelectedRow
        {
            get { return _selectedRow; }
            set
            {
                // TEntry is constrained to class, so this compares references; setting the same
                // row again raises no notification and does not call the hook.
                if (_selectedRow == value) return;

                _selectedRow = value;
                RaisePropertyChanged(nameof(SelectedRow));
                // Runs after the notification, so a hook that re-queries command state already
                // sees the new row.
                SelectedRowChanged();
            }
        }

        /// <summary>
        /// The three names choose the initial filter fields and are handed to the base class.
        /// </summary>
        protected PagedSearchVM(SearchFilterModel searchFieldList, string searchField1, string searchField2, string searchField3) : base(searchField1, searchField2, searchField3)
        {
            // SearchFieldList may be null; SurgeonsMainVM passes null and overrides
            // OnValidateProperty, so CheckSearchFieldValue is not reached there.
            SearchFieldList = searchFieldList;
            CmdStartSearch = new RelayCommand(CmdStartSearchExecute);
            CmdSearchFirst = new RelayCommand(CmdSearchFirstExecute);
            CmdSearchPrior = new RelayCommand(CmdSearchPriorExecute);
            CmdSearchNext = new RelayCommand(CmdSearchNextExecute);
            CmdSearchLast = new RelayCommand(CmdSearchLastExecute);
        }

        /// <summary>
        /// Called after SelectedRow changed to another row.
        /// </summary>
        protected abstract void SelectedRowChanged();

        /// <summary>
        /// Name of the service command that runs the search.
        /// </summary>
        protected abstract string SearchCommand { get; }

        /// <summary>
        /// Grid row for one service row; rowNumber counts on across pages.
        /// </summary>
        protected abstract TEntry CreateEntry(TRow row, int rowNumber);

        /// <summary>
        /// Returns "" when the value is valid and the error text otherwise; a blank or
        /// whitespace-only value always passes.
        /// </summary>
        private string CheckSearchFieldValue(string optValue, string fieldValue)
        {
            var errMsg = Resources.ErrMsg_InvalidFilterValue;
            fieldValue = fieldValue?.Trim();
            if (string.IsNullOrEmpty(fieldValue))
                return "";

            // Only the field's declared FilterType decides the check, as in the cases search.
            SearchFilterFieldModel field = SearchFieldList.FirstOrDefault(x => x.FilterName == optValue);
            // An unknown filter name, or any FilterType other than String and Date, passes without
            // a check.
            if (field != null)
            {
                switch (field.FilterType)
                {
                    case SearchFilterType.String:
                        if (!StrFunctions.IsValidWildcardString(fieldValue, '*')) return errMsg;
                        break;
                    case SearchFilterType.Date:
                        // Date filters must follow the dd.MM.yyyy pattern as StrFunctions
                        // interprets it.
                        if (!StrFunctions.IsValidDateFilterString(fieldValue, "dd.MM.yyyy")) return errMsg;
                        break;
                }
            }
            return "";
        }

        public override string OnValidateProperty(string propertyName)
        {
            switch (propertyName)
            {
                // Each value is checked against the filter name chosen in its own pair, so
                // changing SearchField1 changes the rule for SearchValue1.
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
            // A new search always starts at page 1, so changed filters never ask for a page beyond
            // the new MaxPage.
            SelectPage = 1;
            StartSearch();
        }

        private void StartSearch()
        {
            // The service is only called when all filter values pass validation.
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
            // With MaxPage still 0 (no answer yet or no hits), Next does nothing.
            if (SelectPage < MaxPage)
            {
                SelectPage++;
                StartSearch();
            }
        }
        public ICommand CmdSearchLast { get; }
        public void CmdSearchLastExecute(object param)
        {
            // MaxPage > 0 keeps Last from setting SelectPage to 0 when there are no results.
            if (SelectPage != MaxPage && MaxPage > 0)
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
                JsonCommand cmd = new JsonCommand(SearchCommand, 1);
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
                cmd.Param = JsonConvert.SerializeObject(search);

                JsonResult jrslt = EprdEditServiceHelper.ExecuteCommand(cmd);
                // On a nonzero status the details go only to the trace, the dialog shows just
                // Message, and the previous SearchResult stays in place.
                if (jrslt.Status != 0)
                {
                    string msg = "Bei der Suche ist ein Fehler aufgetreten.\r\n";
                    Trace.WriteLine(AppFunctions.GetTraceMessage("ERROR", msg + jrslt.Message + "\r\n" + jrslt.Details));
                    new DialogMessage(Application.Current.MainWindow, jrslt.Message, "Fehler", MessageBoxButton.OK, MessageBoxImage.Error).ShowDialog();
                    return false;
                }

                var overview = new ObservableCollection<object>();
                // An empty Param gives an empty grid but leaves FilteredRowsCount and MaxPage at
                // their old values.
                if (!string.IsNullOrEmpty(jrslt.Param))
                {
                    SearchResultModel<TRow> result = JsonConvert.DeserializeObject<SearchResultModel<TRow>>(jrslt.Param);

                    FilteredRowsCount = result.FilteredRowsCount;
                    // Ceiling division: 45 hits at 20 per page gives 45 / 20 = 2, the remainder 5
                    // adds one, so MaxPage is 3.
                    MaxPage = FilteredRowsCount / MaxRowsPerPage;
                    if ((FilteredRowsCount % MaxRowsPerPage) > 0) MaxPage++;

                    // Row numbers continue across pages.
                    int rwIndex = MaxRowsPerPage * (SelectPage - 1);
                    foreach (TRow row in result.Rows)
                    {
                        rwIndex++;
                        overview.Add(CreateEntry(row, rwIndex));
                    }
                }

                // The whole collection is replaced rather than cleared, so the binding picks up
                // the new rows through the property change.
                SearchResult = overview;
                return true;
            }
            catch (Exception ex)
            {
                // Transport and deserialization failures land here and are reported; the method
                // then returns false.
                MainModel.Instance.HandleError("Bei der Suche ist ein Fehler aufgetreten.", ex);
            }

            return false;
        }
    }
}
