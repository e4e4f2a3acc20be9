/*
 * Provides the view model for searching Bralador cases. It checks up to three filter values
 * against their filter type definitions, sends a paged search command to the edit service and
 * turns the JSON reply into numbered overview rows. The search group chosen through
 * Search(SearchGroupType) decides which service command is sent. SelectPage and MaxPage drive the
 * first, prior, next and last commands, and each of these reruns the search. A search reaches the
 * service only when IsValid() passes, and a successful reply replaces SearchResult.
 */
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

namespace SolveVex.ViewModels.Bralador.BraladorCases
{
    /// <summary>
    /// Holds the search group and the selected result row; the search fields, values and paging
    /// state come from the base class.
    /// </summary>
    public class BraladorSearchCasesVM : SearchGroupBaseVM
    {
        #region private fields
        /// <summary>
        /// Chooses the service command in Search(); Search(SearchGroupType) writes this field
        /// directly, so no SGType change notification is raised there.
        /// </summary>
        private SearchGroupType _sgType;
        private SearchCasesOverviewResultEntry _selectedRow;
        #endregion

        #region public properties
        public SearchGroupType SGType
        {
            get { return _sgType; }
            set
            {
                _sgType = value;
                RaisePropertyChanged(nameof(SGType));
            }
        }

        public SearchCasesOverviewResultEntry SelectedRow
        {
            get { return _selectedRow; }
            set
            {
                // Returns early when the same reference is assigned again, so neither the change
                // notification nor OnSelectedRowChanged fires twice for one selection.
                if (_selectedRow == value) return;

                _selectedRow = value;
                RaisePropertyChanged(nameof(SelectedRow));
                HandleSelectedRowChanged();
            }
        }
        #endregion

        #region events
        /// <summary>
        /// Raised after SelectedRow changes to a different value; it carries no arguments, so
        /// listeners read SelectedRow themselves.
        /// </summary>
        public event Action OnSelectedRowChanged;
        #endregion

        #region constructors
        /// <summary>
        /// All three field names default to empty strings and go to the base class; the filter
        /// field list and every paging and search command are set up here.
        /// </summary>
        public BraladorSearchCasesVM(string searchField1 = "", string searchField2 = "", string searchField3 = "") : base(searchField1, searchField2, searchField3)
        {
            SearchFieldList = new BraladorCaseSearchFilterFields();
            CmdStartSearch = new RelayCommand(CmdStartSearchExecute);
            CmdClearSearchFields = new RelayCommand(CmdClearSearchFieldsExecute);
            CmdSearchFirst = new RelayCommand(CmdSearchFirstExecute);
            CmdSearchPrior = new RelayCommand(CmdSearchPriorExecute);
            CmdSearchNext = new RelayCommand(CmdSearchNextExecute);
            CmdSearchLast = new RelayCommand(CmdSearchLastExecute);
        }
        #endregion

        #region private methods
        private void HandleSelectedRowChanged()
        {
            OnSelectedRowChanged?.Invoke();
        }
        /// <summary>
        /// Returns an empty string when the value is acceptable and the resource error text
        /// otherwise; optValue is the chosen filter name and fieldValue is the user's input.
        /// </summary>
        private string CheckSearchFieldValue(string optValue, string fieldValue)
        {
            var errMsg = Resources.ErrMsg_InvalidFilterValue;
            // Trimming comes first, so blank or whitespace-only input counts as no filter and
            // passes.
            fieldValue = fieldValue?.Trim();
            if (string.IsNullOrEmpty(fieldValue))
                return "";

            // A fresh field list is searched by filter name; if no filter matches, or its type has
            // no case below, the value passes unchecked.
            SearchFilterFieldModel[] values = new BraladorCaseSearchFilterFields().Where(x => x.FilterName == optValue).ToArray();
            if (values.Any())
            {
                switch (values.First().FilterType)
                {
                    case SearchFilterType.String:
                        if (!StrFunctions.IsValidWildcardString(fieldValue, '*')) return errMsg;
                        break;
                    case SearchFilterType.Boolean:
                        // The comparison ignores case through ToLower, so "TRUE" passes while
                        // "yes" fails.
                        if (!(new[] { "0", "1", "t", "f", "w", "true", "false" }.Contains(fieldValue.ToLower()))) return errMsg;
                        break;
                    case SearchFilterType.Int:
                        if (!StrFunctions.IsNumericInt(fieldValue)) return errMsg;
                        break;
                    case SearchFilterType.PosInt:
                        // Same integer check as Int but bounded to 0 through int.MaxValue, so "-1"
                        // fails.
                        if (!StrFunctions.IsNumericInt(fieldValue, 0, int.MaxValue)) return errMsg;
                        break;
                    case SearchFilterType.Double:
                        if (!StrFunctions.IsDoubleString(fieldValue, true, ',', 8, 3)) return errMsg;
                        break;
                    case SearchFilterType.Date:
                        if (!StrFunctions.IsValidDateFilterString(fieldValue, "dd.MM.yyyy")) return errMsg;
                        break;
                    case SearchFilterType.DateTime:
                        // Accepts either the date-only pattern or the date followed by an HH:mm:ss
                        // time.
                        if (!StrFunctions.IsValidDateFilterString(fieldValue, "dd.MM.yyyy") && !StrFunctions.IsValidDateTimeFilterString(fieldValue, "dd.MM.yyyy HH:mm:ss")) return errMsg;
                        break;
                }
            }
            return "";
        }
        #endregion

        #region IDataErrorInfo methods
        /// <summary>
        /// Object-level validation never reports an error; all checks run per property.
        /// </summary>
        public override string OnValidateObject()
        {
            return "";
        }

        /// <summary>
        /// Each value is checked against the filter named in its paired field, so the allowed
        /// content of SearchValue1 depends on SearchField1.
        /// </summary>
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
        #endregion

        #region commands
        public ICommand CmdStartSearch { get; set; }
        public void CmdStartSearchExecute(object param)
        {
            // A search started by the user always begins on the first page.
            SelectPage = 1;
            StartSearch();
        }

        private void StartSearch()
        {
            // Does nothing when IsValid() is false; the boolean returned by Search() is discarded.
            if (IsValid()) this.Search();
        }

        public ICommand CmdClearSearchFields { get; set; }
        public void CmdClearSearchFieldsExecute(object param)
        {
            // Only empties the values; no search is started.
            SearchValue1 = null;
            SearchValue2 = null;
            SearchValue3 = null;
        }

        public ICommand CmdSearchFirst { get; set; }
        public void CmdSearchFirstExecute(object param)
        {
            // Skips the service round trip when page 1 is already shown.
            if (this.SelectPage != 1)
            {
                this.SelectPage = 1;
                StartSearch();
            }
        }
        public ICommand CmdSearchPrior { get; set; }
        public void CmdSearchPriorExecute(object param)
        {
            // Stops at page 1, so the page number never drops below 1.
            if (this.SelectPage > 1)
            {
                this.SelectPage--;
                StartSearch();
            }
        }
        public ICommand CmdSearchNext { get; set; }
        public void CmdSearchNextExecute(object param)
        {
            // Stops at MaxPage, so the page number never moves past the last known page.
            if (this.SelectPage < this.MaxPage)
            {
                this.SelectPage++;
                StartSearch();
            }
        }
        public ICommand CmdSearchLast { get; set; }
        public void CmdSearchLastExecute(object param)
        {
            // The MaxPage > 0 test keeps the command from setting page 0 when the last result had
            // no pages.
            if (this.SelectPage != this.MaxPage && this.MaxPage > 0)
            {
                this.SelectPage = this.MaxPage;
                StartSearch();
            }
        }
        #endregion

        /// <summary>
        /// Resets to page 1 only when the group actually changes, so repeating the same group keeps
        /// the current page; for example, switching from Work on page 4 to Archive restarts at page
        /// 1.
        /// </summary>
        public bool Search(SearchGroupType searchGroup)
        {
            if (this._sgType != searchGroup)
            {
                this._sgType = searchGroup;
                this.SelectPage = 1;
            }
            return Search();
        }
        public override bool Search()
        {
            try
            {
                JsonCommand cmd;
                // Any group without its own case falls back to the work command.
                switch (_sgType)
                {
                    case SearchGroupType.Work:
                        cmd = new JsonCommand("SEARCH_CASES_WORK", 1);
                        break;
                    case SearchGroupType.ForTransfer:
                        cmd = new JsonCommand("SEARCH_CASES_FOR_TRANSFER", 1);
                        break;
                    case SearchGroupType.Archive:
                        cmd = new JsonCommand("SEARCH_CASES_ARCHIVE", 1);
                        break;
                    case SearchGroupType.Locked:
                        cmd = new JsonCommand("SEARCH_CASES_LOCKED", 1);
                        break;
                    case SearchGroupType.Reversed:
                        cmd = new JsonCommand("SEARCH_CASES_REVERSED", 1);
                        break;
                    default:
                        cmd = new JsonCommand("SEARCH_CASES_WORK", 1);
                        break;
                }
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
                // The filter and paging state travel to the service as JSON in the command's
                // Param.
                cmd.Param = JsonConvert.SerializeObject(search);

                JsonResult jrslt = EprdEditServiceHelper.ExecuteCommand(cmd);
                // A nonzero status is traced with its details and shown to the user, and the
                // method returns false while SearchResult keeps its previous rows.
                if (jrslt.Status != 0)
                {
                    string msg = "Bei der Suche ist ein Fehler aufgetreten.\r\n";
                    Trace.WriteLine(AppFunctions.GetTraceMessage("ERROR", msg + jrslt.Message + "\r\n" + jrslt.Details));
                    new DialogMessage(Application.Current.MainWindow, jrslt.Message, "Fehler", MessageBoxButton.OK, MessageBoxImage.Error).ShowDialog();
                    return false;
                }

                var caseOverview = new ObservableCollection<object>();

                // An empty Param still replaces SearchResult with an empty list, but
                // FilteredRowsCount and MaxPage keep their previous values.
                if (!string.IsNullOrEmpty(jrslt.Param))
                {
                    SearchResultModel<SearchCaseRowModel> result = JsonConvert.DeserializeObject<SearchResultModel<SearchCaseRowModel>>(jrslt.Param);

                    this.FilteredRowsCount = result.FilteredRowsCount;
                    // Rounds up: 45 filtered rows at 20 per page give 45 / 20 = 2, and the
                    // remainder 5 adds one page, so MaxPage is 3.
                    this.MaxPage = (FilteredRowsCount / MaxRowsPerPage);
                    if ((FilteredRowsCount % MaxRowsPerPage) > 0) MaxPage++;


                    if (result.Rows.Any())
                    {
                        // Row numbers continue across pages: on page 3 with 20 rows per page the
                        // counter starts at 40, so the first row shows "41".
                        int rwIndex = MaxRowsPerPage * (this.SelectPage - 1);
                        foreach (SearchCaseRowModel row in result.Rows)
                        {
                            rwIndex++;
                            SearchCasesOverviewResultEntry r = new SearchCasesOverviewResultEntry
                            {
                                Indicator = rwIndex.ToString(),
                                Id = row.Id,
                                StateKey = row.StateKey,
                                CreationTS = row.CreationTS,
                                ClinicCaseId = row.ClinicCaseId,
                                EntryDate = row.EntryDate,
                                SurgeryDate = row.SurgeryDate,
                                AgeOnEntry = row.AgeOnEntry,
                                PatName = row.PatName,
                                BirthdayPat = row.BirthdayPat,
                                InsuranceNr = row.InsuranceNr,
                                InsuranceInstitutionNr = row.InsuranceInstitutionNr,
                                SexKey = row.SexKey,
                                AssentReg = row.AssentReg,
                                AssentSave = row.AssentSave,
                                AssentStat = row.AssentStat,
                                AssentWarn = row.AssentWarn,
                                Typist = row.Typist,
                                Transfered = row.Transfered,
                            };
                            caseOverview.Add(r);
                        }
                    }
                }

                // in die Suchergebnis-Liste kopieren
                SearchResult = caseOverview;
                // True is returned even when the service sent back no rows.
                return true;

            }
            catch (Exception ex)
            {
                // Any exception, including one from deserialization, goes to the central error
                // handler, and the method then returns false.
                MainModel.Instance.HandleError("Bei der Suche ist ein Fehler aufgetreten.", ex);
            }

            return false;
        }
    }
}
