/*
 * Row of the revocations grid: adds the revocation Id, the IK and the four consent values, copied
 * from each search row, to the shared columns.
 */
namespace SolveVex.ViewModels.Bralador.BraladorRevocations
{
    /// <summary>
    /// One row of the revocations overview grid.
    /// </summary>
    public class SearchRevocationsOverviewResultEntry : BraladorOverviewResultEntry
    {
        public string Id { get; set; }
        public string InsuranceInstitutionNr { get; set; }
        public int AssentReg { get; set; }
        public int AssentSave { get; set; }
        public int AssentWarn { get; set; }
        public int AssentStat { get; set; }
    }
}
