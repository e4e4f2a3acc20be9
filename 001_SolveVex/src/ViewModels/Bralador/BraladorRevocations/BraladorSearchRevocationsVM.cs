using EprdEditServiceContracts.CommandModels;
using EprdEditServiceContracts.SearchFieldLists;

namespace SolveVex.ViewModels.Bralador.BraladorRevocations
{
    /// <summary>
    /// Search panel of the revocations overview; same behaviour as the cases search.
    /// </summary>
    public class BraladorSearchRevocationsVM : BraladorSearchOverviewVM<SearchRevocationRowModel, SearchRevocationsOverviewResultEntry>
    {
        /// <summary>
        /// The three names choose the initial filter fields and are handed to the base class.
        /// </summary>
        public BraladorSearchRevocationsVM(string searchField1, string searchField2, string searchField3)
            : base(new BraladorRevocationSearchFilterFields(), "SEARCH_REVOCATIONS_WORK", "SEARCH_REVOCATIONS_FOR_TRANSFER", "SEARCH_REVOCATIONS_ARCHIVE",
                  searchField1, searchField2, searchField3)
        {
        }

        protected override SearchRevocationsOverviewResultEntry CreateEntry(SearchRevocationRowModel row, int rowNumber)
        {
            return new SearchRevocationsOverviewResultEntry
            {
                Indicator = rowNumber.ToString(),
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
            };
        }
    }
}
