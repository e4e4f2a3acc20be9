/*
 * Lists five search groups without explicit values, so Work is 0 and Reversed is 4. Reordering the
 * members changes their underlying integers.
 */
namespace SolveVex.ViewModels.Bralador
{
    public enum SearchGroupType
    {
        Work,
        ForTransfer,
        Archive,
        Locked,
        Reversed
    }
}
