using System.Windows.Controls;

namespace SolveVex.Views.Eprd.EprdCases
{
    /// <summary>
    /// Case overview: list toggles, case commands and the search page (DataContext EprdCasesVM).
    /// </summary>
    public partial class EprdCasesPage : Page
    {
        public EprdCasesPage()
        {
            InitializeComponent();
        }
    }
}
