using System.Windows.Controls;
using System.Windows.Media;
using SolveVex.Models.Shared;

namespace SolveVex.Views.Eprd.EprdCases
{
    /// <summary>
    /// Implant passport page for DialogPrint: the printable part is the grid PrintElement, which
    /// sits in a Grid and holds the screen frame PageBorder.
    /// </summary>
    public partial class EprdPassportPage : Page, IPrintableElement
    {
        public EprdPassportPage()
        {
            InitializeComponent();
        }

        public Visual PrintableElement => PrintElement;
    }
}
