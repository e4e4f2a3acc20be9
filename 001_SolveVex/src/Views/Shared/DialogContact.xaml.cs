using MahApps.Metro.Controls;

namespace SolveVex.Views.Shared
{
    /// <summary>
    /// Contact information (DataContext MainVM for the logo). The close button is the cancel
    /// button, so it and Esc close the modal dialog.
    /// </summary>
    public partial class DialogContact : MetroWindow
    {
        public DialogContact()
        {
            InitializeComponent();
        }
    }
}
