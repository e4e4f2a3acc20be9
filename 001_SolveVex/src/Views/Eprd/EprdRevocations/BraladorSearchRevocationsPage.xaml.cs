using System.Windows.Controls;
using System.Windows.Input;

namespace SolveVex.Views.Eprd.EprdRevocations
{
    /// <summary>
    /// Search and result grid of the revocations overview; DataContext is a BraladorRevocationsVM.
    /// </summary>
    public partial class BraladorSearchRevocationsPage : Page
    {
        public BraladorSearchRevocationsPage()
        {
            InitializeComponent();
        }

        public void TriggerSearchOnKeyDown(object sender, KeyEventArgs e)
        {
            // Moving focus to the button and back commits the typed text before the search starts.
            if (e.Key == Key.Return)
            {
                btnStartSearch.Focus();
                (sender as TextBox)?.Focus();
                btnStartSearch.Command?.Execute(null);
            }
        }
    }
}
