// Stands in for the maker's MVVM library EPRDCommon.WPF (not available here): namespace EPRDCommon.
namespace EPRDCommon
{
    // Client files import the namespace EPRDCommon but use none of its types; this class only
    // makes the namespace exist.
    internal static class NamespaceAnchor
    {
    }
}
