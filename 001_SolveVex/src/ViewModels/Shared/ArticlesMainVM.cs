/*
 * Hosts the articles area. The constructor creates an ArticlesVM, sets it as the DataContext of a
 * new ArticlesPage, and exposes that page as ActiveSubPage for binding; both validation hooks
 * report no errors.
 */
using EPRDCommon.WPF;
using SolveVex.Views.Shared;
using System.Windows.Controls;

namespace SolveVex.ViewModels.Shared
{
    public class ArticlesMainVM : EPRDCommon.WPF.ViewModelBase
    {
        private Page _activeSubPage;
        public Page ActiveSubPage
        {
            get { return _activeSubPage; }
            set
            {
                // No equality guard, so every assignment notifies.
                _activeSubPage = value;
                RaisePropertyChanged("ActiveSubPage");
            }
        }

        public ArticlesMainVM()
        {
            ArticlesVM viewModel = new ArticlesVM();

            ArticlesPage page = new ArticlesPage
            {
                DataContext = viewModel
            };
            ActiveSubPage = page;
        }

        public override string OnValidateObject()
        {
            return "";
        }

        public override string OnValidateProperty(string propertyName)
        {
            return "";
        }
    }
}
