/*
 * Backs the application's own message box, DialogMessage, which follows the WPF MessageBox model.
 * The constructor takes a text, a title, a MessageBoxButton and a MessageBoxImage, and turns them
 * into a title, an icon image and four button visibilities that the view binds to. Each of the
 * four commands expects the DialogMessage as its parameter. It stores the matching
 * MessageBoxResult in the window's Result and then sets DialogResult, which closes the modal
 * window. Callers read which button was pressed from Result.
 */
using SolveVex.Views.Shared;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using SolveVex.Models;
using SolveVex.Properties;
using EprdEditServiceContracts.CommandModels;
using EPRDCommon.WPF;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;

namespace SolveVex.ViewModels.Shared
{
    /// <summary>
    /// DialogMessageVM is VM of class DialogMessage.
    /// </summary>
    public class DialogMessageVM : ViewModelBase
    {

        #region Bindable properties

        /// <summary>
        /// Provides MainVM instance
        /// </summary>
        public MainVM MainVMInstance { get; } = MainVM.Instance;

        private string _title;
        public string Title
        {
            get => _title;
            set
            {
                if (value == _title) return;
                _title = value;
                RaisePropertyChanged(nameof(Title));
            }
        }

        private BitmapImage _icon;
        public BitmapImage Icon
        {
            get => _icon;
            set
            {
                // Reference comparison, so two BitmapImage objects for the same file still count
                // as a change.
                if (ReferenceEquals(value, _icon)) return;
                _icon = value;
                RaisePropertyChanged(nameof(Icon));
            }
        }

        private string _messageText;
        public string MessageText
        {
            get => _messageText;
            set
            {
                if (value == _messageText) return;
                _messageText = value;
                RaisePropertyChanged(nameof(MessageText));
            }
        }

        /// <summary>
        /// All four buttons start collapsed; the constructor makes visible only the ones that the
        /// chosen MessageBoxButton needs.
        /// </summary>
        private Visibility _cmdOKVisibility = Visibility.Collapsed;
        public Visibility CmdOKVisibility
        {
            get => _cmdOKVisibility;
            set
            {
                if (value == _cmdOKVisibility) return;
                _cmdOKVisibility = value;
                RaisePropertyChanged(nameof(CmdOKVisibility));
            }
        }

        private Visibility _cmdCancelVisibility = Visibility.Collapsed;
        public Visibility CmdCancelVisibility
        {
            get => _cmdCancelVisibility;
            set
            {
                if (value == _cmdCancelVisibility) return;
                _cmdCancelVisibility = value;
                RaisePropertyChanged(nameof(CmdCancelVisibility));
            }
        }

        private Visibility _cmdYesVisibility = Visibility.Collapsed;
        public Visibility CmdYesVisibility
        {
            get => _cmdYesVisibility;
            set
            {
                if (value == _cmdYesVisibility) return;
                _cmdYesVisibility = value;
                RaisePropertyChanged(nameof(CmdYesVisibility));
            }
        }

        private Visibility _cmdNoVisibility = Visibility.Collapsed;
        public Visibility CmdNoVisibility
        {
            get => _cmdNoVisibility;
            set
            {
                if (value == _cmdNoVisibility) return;
                _cmdNoVisibility = value;
                RaisePropertyChanged(nameof(CmdNoVisibility));
            }
        }

        #endregion

        //==========================================

        #region Constructor

        /// <summary>
        /// Constructor of class DialogMessageVM.
        /// </summary>
        public DialogMessageVM(string messageText, string title = "", MessageBoxButton messageBoxButton = MessageBoxButton.OK,
            MessageBoxImage messageBoxImage = MessageBoxImage.Information)
        {
            // The commands are created before any property is set, so every button has a command
            // behind it, even one that stays hidden.
            CmdOK = new RelayCommand(CmdOKExecute);
            CmdCancel = new RelayCommand(CmdCancelExecute);
            CmdYes = new RelayCommand(CmdYesExecute);
            CmdNo = new RelayCommand(CmdNoExecute);
            // The localized attention caption is the fallback: a null or empty title keeps it, and
            // any other title replaces it.
            Title = Resources.Caption_Attention;
            if (!string.IsNullOrEmpty(title)) Title = title;
            MessageText = messageText;
            // Each case turns on only the buttons of that MessageBox layout; for example,
            // YesNoCancel shows Yes, No and Cancel but not OK. A value that matches none of these
            // cases leaves every button collapsed.
            switch (messageBoxButton)
            {
                case MessageBoxButton.OK:
                    CmdOKVisibility = Visibility.Visible;
                    break;
                case MessageBoxButton.OKCancel:
                    CmdOKVisibility = Visibility.Visible;
                    CmdCancelVisibility = Visibility.Visible;
                    break;
                case MessageBoxButton.YesNo:
                    CmdYesVisibility = Visibility.Visible;
                    CmdNoVisibility = Visibility.Visible;
                    break;
                case MessageBoxButton.YesNoCancel:
                    CmdYesVisibility = Visibility.Visible;
                    CmdNoVisibility = Visibility.Visible;
                    CmdCancelVisibility = Visibility.Visible;
                    break;
            }
            // MessageBoxImage has aliases with the same numeric values, so Hand and Stop land in
            // the Error case, Exclamation in Warning and Asterisk in Information. The URIs are
            // relative and are resolved by WPF against the application. None gives no icon, and a
            // value matching no case leaves Icon at its default null.
            switch (messageBoxImage)
            {
                case MessageBoxImage.Error:
                    Icon = new BitmapImage(new System.Uri("/Resources/big/error.png", System.UriKind.Relative));
                    break;
                case MessageBoxImage.Warning:
                    Icon = new BitmapImage(new System.Uri("/Resources/big/sign_warning.png", System.UriKind.Relative));
                    break;
                case MessageBoxImage.Information:
                    Icon = new BitmapImage(new System.Uri("/Resources/big/information.png", System.UriKind.Relative));
                    break;
                case MessageBoxImage.None:
                    Icon = null;
                    break;
                case MessageBoxImage.Question:
                    Icon = new BitmapImage(new System.Uri("/Resources/big/question.png", System.UriKind.Relative));
                    break;
            }
        }

        #endregion

        //==========================================

        #region OnValidateObject

        public override string OnValidateObject()
        {
            return "";
        }

        #endregion

        #region OnValidateProperty

        /// <summary>
        /// Accepts every property, because the message dialog has no input fields to check.
        /// </summary>
        public override string OnValidateProperty(string propertyName)
        {
            return "";
        }
        #endregion

        #region commands

        // OK

        public ICommand CmdOK { get; }

        public void CmdOKExecute(object source)
        {
            // Result is written before DialogResult because setting DialogResult on the modal
            // window closes it, and the caller reads Result once ShowDialog has returned. A
            // parameter that is not a DialogMessage leaves the window open.
            if (source is DialogMessage dlg)
            {
                dlg.Result = MessageBoxResult.OK;
                dlg.DialogResult = true;
            }
        }

        // Cancel

        public ICommand CmdCancel { get; }

        public void CmdCancelExecute(object source)
        {
            if (source is DialogMessage dlg)
            {
                dlg.Result = MessageBoxResult.Cancel;
                // Cancel and No set DialogResult to false, OK and Yes true; callers that need to
                // tell Cancel from No must read Result.
                dlg.DialogResult = false;
            }
        }

        // Yes

        public ICommand CmdYes { get; }

        public void CmdYesExecute(object source)
        {
            if (source is DialogMessage dlg)
            {
                // Yes is reported like OK, as DialogResult true; only Result tells the two apart.
                dlg.Result = MessageBoxResult.Yes;
                dlg.DialogResult = true;
            }
        }

        // No

        public ICommand CmdNo { get; }

        public void CmdNoExecute(object source)
        {
            if (source is DialogMessage dlg)
            {
                dlg.Result = MessageBoxResult.No;
                // No closes with DialogResult false, so callers testing ShowDialog() == true
                // take it as a refusal; Result tells it from Cancel.
                dlg.DialogResult = false;
            }
        }

        #endregion

    }
}
