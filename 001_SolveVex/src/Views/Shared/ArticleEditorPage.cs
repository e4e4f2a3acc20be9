/*
 * Editor window that scales itself to the application's zoom level and moves keyboard focus into
 * its first control once loaded. It registers itself as the active window whenever it is
 * activated, and lets the Return key in a text box run the scan button's command.
 */
namespace SolveVex.Views.Shared
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using MahApps.Metro.Controls;

    public partial class ArticleEditorPage : MetroWindow
    {
        public ArticleEditorPage()
        {
            this.InitializeComponent();

            // A zoom of 1 keeps the designed size. A 400 by 300 window at zoom 1.5 becomes 605 by
            // 455, because 5 pixels are added after scaling.
            if (ViewModels.MainVM.Instance.ZoomLevel != 1)
            {
                this.Width = (this.Width * ViewModels.MainVM.Instance.ZoomLevel) + 5;
                this.Height = (this.Height * ViewModels.MainVM.Instance.ZoomLevel) + 5;
            }

            this.Loaded += (sender, e) =>
            {
                this.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            };

            this.Activated += this.OnActivate;
        }

        private void OnActivate(object sender, EventArgs e)
        {
            App.ActiveWindow = this;
        }

        public void TriggerSearchOnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Moving focus to the button and back makes the text box lose focus first, so a
                // LostFocus binding writes the typed text before the command runs.
                this.btnStartScan.Focus();
                (sender as TextBox)?.Focus();
                this.btnStartScan.Command.Execute(null);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Return is also swallowed on key-up, after key-down has already run the scan.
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
