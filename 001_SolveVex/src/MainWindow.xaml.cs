using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Media.Imaging;
using SolveVex.ViewModels;
using MahApps.Metro.Controls;
using TXTextControl;
using XClasses;

namespace SolveVex
{
    /// <summary>
    ///     Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        /// <summary>
        /// Main window; takes its data context from the shared MainVM instance, so every binding in
        /// the layout reads that one view model.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            Uri iconUri = new Uri("pack://application:,,,/Resources/EPRD_New.ico", UriKind.RelativeOrAbsolute);
            this.Icon = BitmapFrame.Create(iconUri);
            DataContext = MainVM.Instance;
            if (MainVM.Instance.FullScreen)
            {
                WindowState = WindowState.Maximized;
            }

            // Records this window as App.ActiveWindow every time it gains focus, not only once at
            // construction.
            this.Activated += OnActivate;
        }

        private void OnActivate(object sender, EventArgs e)
        {
            App.ActiveWindow = this;
        }

        /// <summary>
        /// Pages change only through MainVM.ActivePage; dropping the journal entry keeps Backspace
        /// and the mouse's back button from returning to an earlier page (e.g. the login page).
        /// </summary>
        private void Frame_Navigated(object sender, NavigationEventArgs e)
        {
            ((Frame)sender).NavigationService.RemoveBackEntry();
        }
    }
}
