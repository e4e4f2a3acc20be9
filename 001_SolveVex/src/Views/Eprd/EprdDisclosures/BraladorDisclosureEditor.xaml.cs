using MahApps.Metro.Controls;

namespace SolveVex.Views.Eprd.EprdDisclosures
{
    /// <summary>
    /// Editor window of a self-disclosure request; DataContext is a BraladorDisclosureEditorVM,
    /// whose CmdOk ends it with DialogResult = true after a save.
    /// </summary>
    public partial class BraladorDisclosureEditor : MetroWindow
    {
        public BraladorDisclosureEditor()
        {
            InitializeComponent();
        }
    }
}
