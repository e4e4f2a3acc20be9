using System.Windows.Controls;

namespace SolveVex.Views.Eprd.EprdDisclosures
{
    /// <summary>
    /// Overview of the self-disclosures; DataContext is a BraladorDisclosuresVM.
    /// </summary>
    public partial class EprdDisclosuresPage : Page
    {
        public EprdDisclosuresPage()
        {
            InitializeComponent();
        }
    }
}
