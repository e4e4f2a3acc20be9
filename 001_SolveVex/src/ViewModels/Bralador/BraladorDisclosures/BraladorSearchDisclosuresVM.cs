using EprdEditServiceContracts.CommandModels;
using EprdEditServiceContracts.SearchFieldLists;

namespace SolveVex.ViewModels.Bralador.BraladorDisclosures
{
    /// <summary>
    /// Search panel of the self-disclosures overview; same behaviour as the cases search.
    /// </summary>
    public class BraladorSearchDisclosuresVM : BraladorSearchOverviewVM<SearchDisclosureRowModel, SearchDisclosuresOverviewResultEntry>
    {
        /// <summary>
        /// The three names choose the initial filter fields and are handed to the base class.
        /// </summary>
        public BraladorSearchDisclosuresVM(string searchField1, string searchField2, string searchField3)
            : base(new BraladorDisclosureSearchFilterFields(), "SEARCH_DISCLOSURES_WORK", "SEARCH_DISCLOSURES_FOR_TRANSFER", "SEARCH_DISCLOSURES_ARCHIVE",
                  searchField1, searchField2, searchField3)
        {
        }

        protected override SearchDisclosuresOverviewResultEntry CreateEntry(SearchDisclosureRowModel row, int rowNumber)
        {
            return new SearchDisclosuresOverviewResultEntry
            {
                Indicator = rowNumber.ToString(),
                Id = row.Id,
                StateKey = row.StateKey,
                CreationTS = row.CreationTS,
                Typist = row.Typist,
                NamePat = row.NamePat,
                InsuranceNr = row.InsuranceNr,
                BirthdayPat = row.BirthdayPat,
                SexKey = row.SexKey,
                RequestNr = row.RequestNr,
            };
        }
    }
}
