using System.Windows.Controls;

namespace SolveVex.Views.Eprd.EprdRevocations
{
    /// <summary>
    /// Overview of the revocations; DataContext is a BraladorRevocationsVM.
    /// </summary>
    public partial class EprdRevocationsPage : Page
    {
        public EprdRevocationsPage()
        {
            InitializeComponent();
        }
    }
}
