using EPRDCommon.WPF;
using SolveVex.ViewModels.Shared;
using EprdEditServiceContracts.CommandModels;
using System;
using System.Windows.Input;

namespace SolveVex.ViewModels.Bralador
{
    /// <summary>
    /// Search panel of a Bralador overview (revocations, self-disclosures); same behaviour as the
    /// cases search. The search group (SGType) chooses one of three service commands.
    /// </summary>
    public abstract class BraladorSearchOverviewVM<TRow, TEntry> : PagedSearchVM<TRow, TEntry> where TEntry : class
    {
        #region private fields
        private SearchGroupType _sgType;
        private readonly string _cmdWork;
        private readonly string _cmdForTransfer;
        private readonly string _cmdArchive;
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
        #endregion

        #region events
        public event Action OnSelectedRowChanged;
        #endregion

        #region constructors
        protected BraladorSearchOverviewVM(SearchFilterModel searchFieldList, string cmdWork, string cmdForTransfer, string cmdArchive,
            string searchField1, string searchField2, string searchField3) : base(searchFieldList, searchField1, searchField2, searchField3)
        {
            _cmdWork = cmdWork;
            _cmdForTransfer = cmdForTransfer;
            _cmdArchive = cmdArchive;
            CmdClearSearchFields = new RelayCommand(CmdClearSearchFieldsExecute);
        }
        #endregion

        protected override void SelectedRowChanged()
        {
            OnSelectedRowChanged?.Invoke();
        }

        public ICommand CmdClearSearchFields { get; }
        public void CmdClearSearchFieldsExecute(object param)
        {
            SearchValue1 = null;
            SearchValue2 = null;
            SearchValue3 = null;
        }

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

        protected override string SearchCommand
        {
            get
            {
                switch (_sgType)
                {
                    case SearchGroupType.ForTransfer:
                        return _cmdForTransfer;
                    case SearchGroupType.Archive:
                        return _cmdArchive;
                    // The service has no locked or reversed revocations or disclosures: they fall
                    // back to the work list, as any unlisted group does in the cases search.
                    default:
                        return _cmdWork;
                }
            }
        }
    }
}
