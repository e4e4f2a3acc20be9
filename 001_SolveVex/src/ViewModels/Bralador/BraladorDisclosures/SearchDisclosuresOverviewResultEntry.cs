namespace SolveVex.ViewModels.Bralador.BraladorDisclosures
{
    /// <summary>
    /// One row of the self-disclosures overview grid.
    /// </summary>
    public class SearchDisclosuresOverviewResultEntry : BraladorOverviewResultEntry
    {
        public int Id { get; set; }
        public string NamePat { get; set; }
        public string RequestNr { get; set; }
    }
}
