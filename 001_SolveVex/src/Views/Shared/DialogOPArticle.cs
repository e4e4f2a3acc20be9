/*
 * Search dialog that enlarges itself by the application's zoom factor and focuses its first
 * control when loaded. It turns Return in a text box into running the search button's command.
 */
namespace SolveVex.Views.Shared
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using MahApps.Metro.Controls;

    public partial class DialogOPArticle : MetroWindow
    {
        public DialogOPArticle()
        {
            this.InitializeComponent();
            
            if (ViewModels.MainVM.Instance.ZoomLevel != 1)
            {
                this.Width = (this.Width * ViewModels.MainVM.Instance.ZoomLevel) + 5;
                this.Height = (this.Height * ViewModels.MainVM.Instance.ZoomLevel) + 5;
            }

            this.Loaded += (sender, e) =>
            {
                this.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            };
        }

        public void TriggerSearchOnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Focusing the button and then the box again pushes any LostFocus binding on the
                // box, so the search sees the current text.
                this.btnStartSearch.Focus();
                (sender as TextBox)?.Focus();
                this.btnStartSearch.Command.Execute(null);
                e.Handled = true;
            }
        }

        /// <summary>
        /// The matching key-up is marked handled too, so Return is consumed as a pair.
        /// </summary>
        public void TriggerSearchOnKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                e.Handled = true;
            }
        }
    }
}
