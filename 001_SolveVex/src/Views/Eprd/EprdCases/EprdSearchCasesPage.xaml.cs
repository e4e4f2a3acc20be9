/*
 * Code-behind for a search page that runs the search button's command when Return is pressed in a
 * text box. Like the editor, it moves focus to the button and back first, but it does not mark the
 * key as handled.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace SolveVex.Views.Eprd.EprdCases
{
    /// <summary>
    /// Interaction logic for EprdSearchCasesPage.xaml
    /// </summary>
    public partial class EprdSearchCasesPage : Page
    {
        public EprdSearchCasesPage()
        {
            InitializeComponent();
        }

        public void TriggerSearchOnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                btnStartSearch.Focus();
                (sender as TextBox)?.Focus();
                btnStartSearch.Command.Execute(null);
            }
        }
    }
}
