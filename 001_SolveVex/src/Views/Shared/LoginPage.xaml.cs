using System.Windows;
using System.Windows.Controls;

namespace SolveVex.Views.Shared
{
    /// <summary>
    /// Login page; DataContext is a LoginVM, which reads pbPassword itself.
    /// </summary>
    public partial class LoginPage : Page
    {
        public LoginPage()
        {
            InitializeComponent();
            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // A pre-filled user name (command line) puts the cursor into the password box.
            if (string.IsNullOrEmpty(tbUserName.Text))
            {
                tbUserName.Focus();
            }
            else
            {
                pbPassword.Focus();
            }
        }
    }
}
