using System.Windows.Controls;

namespace SolveVex.Views.Shared
{
    /// <summary>
    /// Article list screen: logo, header, new/edit/delete and the search page of ArticlesVM.
    /// </summary>
    public partial class ArticlesPage : Page
    {
        public ArticlesPage()
        {
            InitializeComponent();
        }
    }
}
