/*
 * Code-behind for a dialog window. On load it moves keyboard focus to the first focusable element,
 * and it caps its height at the main window's height. Each time it is activated it records itself
 * as the application's active window. Pressing Return in a text box runs the scan button's
 * command.
 */
using SolveVex.ViewModels;
using SolveVex.ViewModels.Bralador;
using MahApps.Metro.Controls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SolveVex.Views.Eprd.EprdCases
{
    /// <summary>
    /// Interaction logic for EprdCaseEditor.xaml
    /// </summary>
    public partial class EprdCaseEditor : MetroWindow
    {
        public EprdCaseEditor()
        {
            InitializeComponent();
            Loaded += (sender, e) =>
            {
                MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            };

            if (Application.Current.MainWindow != null)
            {
                this.MaxHeight = Application.Current.MainWindow.Height;
            }

            Activated += OnActivate;
        }

        private void OnActivate(object sender, EventArgs e)
        {
            App.ActiveWindow = this;
        }

        public void TriggerSearchOnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Moving focus to the button and back makes the text box lose focus, so a binding
                // that updates on lost focus stores the typed text before the command runs.
                btnStartScan.Focus();
                (sender as TextBox)?.Focus();
                btnStartScan.Command.Execute(null);
                e.Handled = true;
            }
        }

        public void TriggerSearchOnKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Marks the release of Return as handled too, so no other handler acts on it.
                e.Handled = true;
            }
        }
    }
}
