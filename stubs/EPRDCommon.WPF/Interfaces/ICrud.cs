// Stands in for the maker's MVVM library EPRDCommon.WPF (not available here): CRUD contract.
namespace EPRDCommon.WPF.Interfaces
{
    public interface ICrud
    {
        int Create();
        int Read();
        int Update();
        int Delete();
    }
}
