using System.Windows.Controls;
using SolveVex.ViewModels;

namespace SolveVex.Views.Eprd
{
    /// <summary>
    /// EPRD data page: buttons for cases, revocations and self-disclosures and a frame showing the
    /// chosen overview.
    /// </summary>
    public partial class EprdMainPage : Page
    {
        public EprdMainPage(EprdMainVM viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
