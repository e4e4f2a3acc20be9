/*
 * Text dialog that puts keyboard focus in its main text box right after its controls are built.
 */
namespace SolveVex.Views.Shared
{
    using MahApps.Metro.Controls;

    public partial class DialogTxt : MetroWindow
    {
        public DialogTxt()
        {
            this.InitializeComponent();
            this.tbMain.Focus();
        }
    }
}
