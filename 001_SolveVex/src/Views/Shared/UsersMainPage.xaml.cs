/*
 * Runs the user search when Return is pressed in a search text box, then marks the key as handled.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace SolveVex.Views.Shared
{
    /// <summary>
    /// User administration page; DataContext is UsersMainVM.
    /// </summary>
    public partial class UsersMainPage : Page
    {
        public UsersMainPage()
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
                // Setting Handled stops the Return from bubbling to further handlers after the
                // search.
                e.Handled = true;
            }
        }
    }
}
