using System.Windows.Controls;
using System.Windows.Input;

namespace SolveVex.Views.Eprd.EprdDisclosures
{
    /// <summary>
    /// Search and result grid of the self-disclosures overview; DataContext is a BraladorDisclosuresVM.
    /// </summary>
    public partial class BraladorSearchDisclosuresPage : Page
    {
        public BraladorSearchDisclosuresPage()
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
