/*
 * Binds the generic paged search to the internal article catalogue. The article filter field list
 * drives the value checks. Each result row is copied into an overview entry numbered by its
 * position across pages, and selection changes are passed on as an event.
 */
using EprdEditServiceContracts.CommandModels;
using EprdEditServiceContracts.SearchFieldLists;
using System;

namespace SolveVex.ViewModels.Shared
{
    /// <summary>
    /// Search panel of the internal article catalogue: three filter pairs, paging and the result
    /// rows of SEARCH_INTERNAL_ARTICLES.
    /// </summary>
    public class SearchArticlesVM : PagedSearchVM<SearchIntArticleRowModel, SearchArticlesOverviewResultEntry>
    {
        /// <summary>
        /// No argument is passed; handlers read SelectedRow themselves.
        /// </summary>
        public event Action OnSelectedRowChanged;

        public SearchArticlesVM(string searchField1, string searchField2, string searchField3) : base(new ArticleSearchFilterFields(), searchField1, searchField2, searchField3)
        {
        }

        protected override void SelectedRowChanged()
        {
            OnSelectedRowChanged?.Invoke();
        }

        protected override string SearchCommand => "SEARCH_INTERNAL_ARTICLES";

        protected override SearchArticlesOverviewResultEntry CreateEntry(SearchIntArticleRowModel row, int rowNumber)
        {
            return new SearchArticlesOverviewResultEntry
            {
                Indicator = rowNumber.ToString(),
                Id = row.Id,
                PrimArticleNr = row.PrimArticleNr,
                ArticleTypeCode = row.ArticleTypeCode,
                ArticleType = row.ArticleType,
                ProducerCode = row.ProducerCode,
                Producer = row.Producer,
                Description = row.Description,
            };
        }
    }
}
