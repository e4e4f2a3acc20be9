using System.Windows.Controls;

namespace SolveVex.Views.Shared
{
    /// <summary>
    /// Host page of the article section; shows ArticlesMainVM.ActiveSubPage.
    /// </summary>
    public partial class ArticlesMainPage : Page
    {
        public ArticlesMainPage()
        {
            InitializeComponent();
        }
    }
}
