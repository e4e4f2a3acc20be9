using System.Windows;
using MahApps.Metro.Controls;
using SolveVex.ViewModels.Shared;

namespace SolveVex.Views.Shared
{
    /// <summary>
    /// Message box of the client; the buttons' commands (DialogMessageVM) set Result and close.
    /// </summary>
    public partial class DialogMessage : MetroWindow
    {
        /// <summary>
        /// The button pressed. Closing without a button leaves the answer a message box gives on
        /// Esc: OK for OK, No for YesNo, Cancel otherwise.
        /// </summary>
        public MessageBoxResult Result { get; set; }

        /// <summary>
        /// A window that was never shown (or is closed) is not accepted by WPF as owner; the
        /// dialog then opens without owner in the middle of the screen.
        /// </summary>
        public DialogMessage(Window owner, string text, string caption, MessageBoxButton button, MessageBoxImage image)
        {
            InitializeComponent();
            if (owner != null && PresentationSource.FromVisual(owner) != null)
            {
                Owner = owner;
                WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            Result = button == MessageBoxButton.OK ? MessageBoxResult.OK
                   : button == MessageBoxButton.YesNo ? MessageBoxResult.No
                   : MessageBoxResult.Cancel;
            DataContext = new DialogMessageVM(text, caption, button, image);
        }

        /// <summary>
        /// Shows the message modally over the last active window and returns the button pressed.
        /// </summary>
        public static MessageBoxResult Show(string text, string caption, MessageBoxButton button,
            MessageBoxImage image = MessageBoxImage.Information)
        {
            return Show(App.ActiveWindow, text, caption, button, image);
        }

        /// <summary>
        /// Shows the message modally over owner and returns the button pressed.
        /// </summary>
        public static MessageBoxResult Show(Window owner, string text, string caption,
            MessageBoxButton button = MessageBoxButton.OK, MessageBoxImage image = MessageBoxImage.Information)
        {
            DialogMessage dlg = new DialogMessage(owner, text, caption, button, image);
            dlg.ShowDialog();
            return dlg.Result;
        }
    }
}
