using System.Windows.Controls;
using System.Windows.Input;

namespace SolveVex.Views.Shared
{
    /// <summary>
    /// Search panel and result grid of the article list; DataContext is ArticlesVM.
    /// </summary>
    public partial class SearchArticlesPage : Page
    {
        public SearchArticlesPage()
        {
            InitializeComponent();
        }

        public void TriggerSearchOnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                btnStartSearch.Focus();
                (sender as TextBox)?.Focus();
                btnStartSearch.Command.Execute(null);
                e.Handled = true;
            }
        }
    }
}
