/*
 * A plain data holder for one row of an article search overview; its eight string properties have
 * setters but raise no change notifications.
 */
namespace SolveVex.ViewModels.Shared
{
    public class SearchArticlesOverviewResultEntry
    {
        public string Indicator { get; set; }
        public string Id { get; set; }
        public string PrimArticleNr { get; set; }
        public string ArticleTypeCode { get; set; }
        public string ArticleType { get; set; }
        public string ProducerCode { get; set; }
        public string Producer { get; set; }
        public string Description { get; set; }
    }
}
