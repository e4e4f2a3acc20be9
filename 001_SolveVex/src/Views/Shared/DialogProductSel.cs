/*
 * Product selection window whose code-behind moves keyboard focus to the first focusable control
 * once the window has loaded, so typing can start at once.
 */
namespace SolveVex.Views.Shared
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using MahApps.Metro.Controls;

    public partial class DialogProductSel : MetroWindow
    {
        public DialogProductSel()
        {
            this.InitializeComponent();

            this.Loaded += (sender, e) =>
            {
                this.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            };
        }
    }
}
