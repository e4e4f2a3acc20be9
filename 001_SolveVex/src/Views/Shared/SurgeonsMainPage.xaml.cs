/*
 * Turns Return in a search box into a run of the search button's command.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace SolveVex.Views.Shared
{
    /// <summary>
    /// Surgeon administration page; DataContext is SurgeonsMainVM.
    /// </summary>
    public partial class SurgeonsMainPage : Page
    {
        public SurgeonsMainPage()
        {
            InitializeComponent();
        }

        public void TriggerSearchOnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Taking focus from the text box pushes LostFocus-bound text into the view model
                // before the search runs.
                btnStartSearch.Focus();
                (sender as TextBox)?.Focus();
                btnStartSearch.Command.Execute(null);
                e.Handled = true;
            }
        }
    }
}
