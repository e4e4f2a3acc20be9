/*
 * Backs a dialog that shows a header and a plain text, both string properties bound by the view.
 * OK closes the window passed as parameter with DialogResult true; Cancel clears DialogResult and
 * closes the window explicitly.
 */
using EPRDCommon.WPF;
using System.Windows.Input;

namespace SolveVex.ViewModels.Shared
{
    /// <summary>
    /// DialogTxtVM ist die VM für den Text-Dialog.
    /// </summary>
    public class DialogTxtVM : ViewModelBase
    {

        #region Bindable properties

        private string _header;
        public string Header
        {
            get => _header;
            set
            {
                if (_header == value) return;
                _header = value;
                RaisePropertyChanged(nameof(Header));
            }
        }

        private string _document;
        public string Document
        {
            get => _document;
            set
            {
                // Ordinary string comparison, so setting equal text raises no notification.
                if (_document == value) return;
                _document = value;
                RaisePropertyChanged(nameof(Document));
            }
        }

        #endregion

        //==========================================

        #region Constructor
        public DialogTxtVM()
        {
            CmdOK = new RelayCommand(CmdOKExecute);
            CmdCancel = new RelayCommand(CmdCancelExecute);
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
        /// There is no input to check, so every property is accepted.
        /// </summary>
        public override string OnValidateProperty(string propertyName)
        {
            return "";
        }
        #endregion

        #region commands

        // OK

        public ICommand CmdOK { get; private set; }

        /// <summary>
        /// A parameter that is not a Window leaves the dialog open.
        /// </summary>
        public void CmdOKExecute(object source)
        {
            // Dialog result „true“
            if (source is System.Windows.Window w)
                w.DialogResult = true;
        }

        // Cancel

        public ICommand CmdCancel { get; private set; }

        public void CmdCancelExecute(object source)
        {
            if (source is System.Windows.Window w)
            {
                // Assigning null to DialogResult does not close a window, so Close is called
                // separately. Unlike the other dialogs here, this Cancel does not set DialogResult
                // to false.
                w.DialogResult = null;
                w.Close();
            }
        }

        #endregion
    }
}
