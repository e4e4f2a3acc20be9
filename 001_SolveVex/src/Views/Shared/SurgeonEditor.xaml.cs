using MahApps.Metro.Controls;

namespace SolveVex.Views.Shared
{
    /// <summary>
    /// Surgeon editor window; DataContext is SurgeonEditorVM.
    /// </summary>
    public partial class SurgeonEditor : MetroWindow
    {
        public SurgeonEditor()
        {
            InitializeComponent();
        }
    }
}
