using MahApps.Metro.Controls;

namespace SolveVex.Views.Shared
{
    /// <summary>
    /// Licence information (DialogInfoVM). The close button is the cancel button, so it and Esc
    /// close the modal dialog.
    /// </summary>
    public partial class DialogInfo : MetroWindow
    {
        public DialogInfo()
        {
            InitializeComponent();
        }
    }
}
