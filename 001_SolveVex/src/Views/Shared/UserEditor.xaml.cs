using System.Windows;
using MahApps.Metro.Controls;
using SolveVex.ViewModels.Shared;

namespace SolveVex.Views.Shared
{
    /// <summary>
    /// User editor window; DataContext is UserEditorVM. Password boxes do not bind, so their
    /// values are handed to the view model here.
    /// </summary>
    public partial class UserEditor : MetroWindow
    {
        public UserEditor()
        {
            InitializeComponent();
        }

        private void OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            if (DataContext is UserEditorVM vm)
            {
                vm.Password = pbPassword.Password;
                vm.PasswordRepeat = pbPasswordRepeat.Password;
            }
        }
    }
}
