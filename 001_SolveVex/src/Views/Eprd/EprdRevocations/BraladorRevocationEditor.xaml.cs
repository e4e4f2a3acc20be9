using MahApps.Metro.Controls;

namespace SolveVex.Views.Eprd.EprdRevocations
{
    /// <summary>
    /// Editor window of a revocation; DataContext is a BraladorRevocationEditorVM, whose CmdOk
    /// ends it with DialogResult = true after a save.
    /// </summary>
    public partial class BraladorRevocationEditor : MetroWindow
    {
        public BraladorRevocationEditor()
        {
            InitializeComponent();
        }
    }
}
