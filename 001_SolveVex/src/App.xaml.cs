using System.Windows;
using SolveVex.Models.Shared;

namespace SolveVex
{
    /// <summary>
    /// Application start: reads the command line, then shows the main window.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// The window that was activated last (main window, case editor, article editor).
        /// </summary>
        public static Window ActiveWindow { get; set; }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // The MainVM constructor reads the checked parameters (errors, user, password), so
            // they are parsed and validated before the main window touches MainVM.Instance.
            CliModel.Instance.InitFromCliArgs(e.Args);
            CliModel.Instance.Validate();

            MainWindow window = new MainWindow();
            MainWindow = window;
            window.Show();
        }
    }
}
