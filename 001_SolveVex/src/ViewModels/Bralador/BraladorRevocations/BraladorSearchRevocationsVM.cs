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

namespace SolveVex.ViewModels.Bralador.BraladorRevocations
{
    /// <summary>
    /// Search panel of the revocations overview; same behaviour as the cases search.
    /// </summary>
    public class BraladorSearchRevocationsVM : SearchGroupBaseVM
    {
        #region private fields
        private SearchGroupType _sgType;
        private SearchRevocationsOverviewResultEntry _selectedRow;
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

        public SearchRevocationsOverviewResultEntry SelectedRow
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
        #endregion

        #region events
        public event Action OnSelectedRowChanged;
        #endregion

        #region constructors
        /// <summary>
        /// The three names choose the initial filter fields and are handed to the base class.
        /// </summary>
        public BraladorSearchRevocationsVM(string searchField1 = "", string searchField2 = "", string searchField3 = "") : base(searchField1, searchField2, searchField3)
        {
            SearchFieldList = new BraladorRevocationSearchFilterFields();
            CmdStartSearch = new RelayCommand(CmdStartSearchExecute);
            CmdClearSearchFields = new RelayCommand(CmdClearSearchFieldsExecute);
            CmdSearchFirst = new RelayCommand(CmdSearchFirstExecute);
            CmdSearchPrior = new RelayCommand(CmdSearchPriorExecute);
            CmdSearchNext = new RelayCommand(CmdSearchNextExecute);
            CmdSearchLast = new RelayCommand(CmdSearchLastExecute);
        }
        #endregion

        #region private methods
        private string CheckSearchFieldValue(string optValue, string fieldValue)
        {
            var errMsg = Resources.ErrMsg_InvalidFilterValue;
            fieldValue = fieldValue?.Trim();
            if (string.IsNullOrEmpty(fieldValue))
                return "";

            // Only the field's declared FilterType decides the check, as in the cases search.
            SearchFilterFieldModel[] values = new BraladorRevocationSearchFilterFields().Where(x => x.FilterName == optValue).ToArray();
            if (values.Any())
            {
                switch (values.First().FilterType)
                {
                    case SearchFilterType.String:
                        if (!StrFunctions.IsValidWildcardString(fieldValue, '*')) return errMsg;
                        break;
                    case SearchFilterType.Boolean:
                        if (!(new[] { "0", "1", "t", "f", "w", "true", "false" }.Contains(fieldValue.ToLower()))) return errMsg;
                        break;
                    case SearchFilterType.Int:
                        if (!StrFunctions.IsNumericInt(fieldValue)) return errMsg;
                        break;
                    case SearchFilterType.PosInt:
                        if (!StrFunctions.IsNumericInt(fieldValue, 0, int.MaxValue)) return errMsg;
                        break;
                    case SearchFilterType.Double:
                        if (!StrFunctions.IsDoubleString(fieldValue, true, ',', 8, 3)) return errMsg;
                        break;
                    case SearchFilterType.Date:
                        if (!StrFunctions.IsValidDateFilterString(fieldValue, "dd.MM.yyyy")) return errMsg;
                        break;
                    case SearchFilterType.DateTime:
                        if (!StrFunctions.IsValidDateFilterString(fieldValue, "dd.MM.yyyy") && !StrFunctions.IsValidDateTimeFilterString(fieldValue, "dd.MM.yyyy HH:mm:ss")) return errMsg;
                        break;
                }
            }
            return "";
        }
        #endregion

        #region IDataErrorInfo methods
        public override string OnValidateObject()
        {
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
        #endregion

        #region commands
        public ICommand CmdStartSearch { get; set; }
        public void CmdStartSearchExecute(object param)
        {
            SelectPage = 1;
            StartSearch();
        }

        private void StartSearch()
        {
            // The service is only called when all three filter values pass validation.
            if (IsValid()) this.Search();
        }

        public ICommand CmdClearSearchFields { get; set; }
        public void CmdClearSearchFieldsExecute(object param)
        {
            SearchValue1 = null;
            SearchValue2 = null;
            SearchValue3 = null;
        }

        public ICommand CmdSearchFirst { get; set; }
        public void CmdSearchFirstExecute(object param)
        {
            if (this.SelectPage != 1)
            {
                this.SelectPage = 1;
                StartSearch();
            }
        }
        public ICommand CmdSearchPrior { get; set; }
        public void CmdSearchPriorExecute(object param)
        {
            if (this.SelectPage > 1)
            {
                this.SelectPage--;
                StartSearch();
            }
        }
        public ICommand CmdSearchNext { get; set; }
        public void CmdSearchNextExecute(object param)
        {
            if (this.SelectPage < this.MaxPage)
            {
                this.SelectPage++;
                StartSearch();
            }
        }
        public ICommand CmdSearchLast { get; set; }
        public void CmdSearchLastExecute(object param)
        {
            if (this.SelectPage != this.MaxPage)
            {
                this.SelectPage = this.MaxPage;
                StartSearch();
            }
        }
        #endregion

        public bool Search(SearchGroupType searchGroup)
        {
            // A switch to another list restarts at page 1.
            if (this._sgType != searchGroup)
            {
                this.SGType = searchGroup;
                this.SelectPage = 1;
            }
            return Search();
        }
        public override bool Search()
        {
            try
            {
                JsonCommand cmd;
                switch (_sgType)
                {
                    case SearchGroupType.ForTransfer:
                        cmd = new JsonCommand("SEARCH_REVOCATIONS_FOR_TRANSFER", 1);
                        break;
                    case SearchGroupType.Archive:
                        cmd = new JsonCommand("SEARCH_REVOCATIONS_ARCHIVE", 1);
                        break;
                    // The service has no locked or reversed revocations: they fall back to the
                    // work list, as any unlisted group does in the cases search.
                    default:
                        cmd = new JsonCommand("SEARCH_REVOCATIONS_WORK", 1);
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
                cmd.Param = JsonConvert.SerializeObject(search);

                JsonResult jrslt = EprdEditServiceHelper.ExecuteCommand(cmd);
                if (jrslt.Status != 0)
                {
                    string msg = "Bei der Suche ist ein Fehler aufgetreten.\r\n";
                    Trace.WriteLine(AppFunctions.GetTraceMessage("ERROR", msg + jrslt.Message + "\r\n" + jrslt.Details));
                    new DialogMessage(Application.Current.MainWindow, jrslt.Message, "Fehler", MessageBoxButton.OK, MessageBoxImage.Error).ShowDialog();
                    return false;
                }

                var overview = new ObservableCollection<object>();

                if (!string.IsNullOrEmpty(jrslt.Param))
                {
                    SearchResultModel<SearchRevocationRowModel> result = JsonConvert.DeserializeObject<SearchResultModel<SearchRevocationRowModel>>(jrslt.Param);

                    this.FilteredRowsCount = result.FilteredRowsCount;
                    this.MaxPage = (FilteredRowsCount / MaxRowsPerPage);
                    if ((FilteredRowsCount % MaxRowsPerPage) > 0) MaxPage++;

                    // Row numbers continue across pages.
                    int rwIndex = MaxRowsPerPage * (this.SelectPage - 1);
                    foreach (SearchRevocationRowModel row in result.Rows)
                    {
                        rwIndex++;
                        overview.Add(new SearchRevocationsOverviewResultEntry
                        {
                            Indicator = rwIndex.ToString(),
                            Id = row.Id,
                            StateKey = row.StateKey,
                            CreationTS = row.CreationTS,
                            Typist = row.Typist,
                            InsuranceInstitutionNr = row.InsuranceInstitutionNr,
                            InsuranceNr = row.InsuranceNr,
                            BirthdayPat = row.BirthdayPat,
                            SexKey = row.SexKey,
                            AssentReg = row.AssentReg,
                            AssentSave = row.AssentSave,
                            AssentWarn = row.AssentWarn,
                            AssentStat = row.AssentStat,
                        });
                    }
                }

                SearchResult = overview;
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
