using MahApps.Metro.Controls;

namespace SolveVex.Views.Shared
{
    /// <summary>
    /// Shows a FlowDocument (DialogDocVM); OK and Cancel close through the view model.
    /// </summary>
    public partial class DialogDoc : MetroWindow
    {
        public DialogDoc()
        {
            InitializeComponent();
        }
    }
}
