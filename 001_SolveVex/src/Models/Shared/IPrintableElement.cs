/*
 * Declares a single getter through which an implementer supplies the WPF visual to be printed.
 */
using System.Windows.Media;

namespace SolveVex.Models.Shared
{
    public interface IPrintableElement
    {
        Visual PrintableElement { get; }
    }
}
