/*
 * Backs a modal dialog that displays a FlowDocument. The view binds Document, and the OK and
 * Cancel commands take the window as their parameter and close it by setting its DialogResult to
 * true or false.
 */
using EPRDCommon.WPF;
using System.Windows.Documents;
using System.Windows.Input;

namespace SolveVex.ViewModels.Shared
{
    /// <summary>
    /// DialogDocVM ist die VM für den FlowDokument-Dialog.
    /// </summary>
    public class DialogDocVM : ViewModelBase
    {

        #region Bindable properties

        private FlowDocument _document;
        public FlowDocument Document
        {
            get => _document;
            set
            {
                // Compared by reference, so assigning the same FlowDocument instance again raises
                // no change notification.
                if (ReferenceEquals(_document, value)) return;
                _document = value;
                RaisePropertyChanged(nameof(Document));
            }
        }

        #endregion

        //==========================================
        #region Constructor
        public DialogDocVM()
        {
            CmdOK = new RelayCommand(CmdOKExecute);
            CmdCancel = new RelayCommand(CmdCancelExecute);
        }
        #endregion

        //==========================================

        #region OnValidateObject
        public override string OnValidateObject()
        {
            // Nothing to validate; an empty string is the no-error result.
            return "";
        }
        #endregion

        #region OnValidateProperty
        public override string OnValidateProperty(string propertyName)
        {
            return "";
        }
        #endregion

        #region commands

        // OK

        public ICommand CmdOK { get; private set; }
        public void CmdOKExecute(object source)
        {
            // Dialog result „true“
            if (source is System.Windows.Window w)
                w.DialogResult = true;
        }

        // Cancel

        public ICommand CmdCancel { get; private set; }
        /// <summary>
        /// A parameter that is not a Window is ignored, and the dialog stays open.
        /// </summary>
        public void CmdCancelExecute(object source)
        {
            if (source is System.Windows.Window w)
                w.DialogResult = false;
        }
        #endregion
    }
}
