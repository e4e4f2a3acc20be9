/*
 * Backs the surgeon dialog. CmdOK writes the trimmed names through SurgeonModelClient, creating or
 * updating by InsertMode, and closes the dialog with DialogResult true only after the service call
 * succeeds. CmdCancel closes it without a result after a confirmation. The caller fills Id and the
 * names before showing the dialog when editing.
 */
using EPRDCommon.WPF;
using SolveVex.Helper;
using SolveVex.Models;
using SolveVex.Models.Shared;
using SolveVex.Views.Shared;
using System;
using System.ComponentModel.DataAnnotations;
using System.Windows;
using System.Windows.Input;

namespace SolveVex.ViewModels.Shared
{
    /// <summary>
    /// Dialog model for creating or editing one surgeon: title, first name and last name.
    /// </summary>
    public class SurgeonEditorVM : EPRDCommon.WPF.ViewModelBase
    {
        /// <summary>
        /// A new surgeon gets a fresh GUID as its Id; editing overwrites it with the stored Id.
        /// </summary>
        public string Id { get; set; } = Guid.NewGuid().ToString();
        /// <summary>
        /// True calls Create, false calls Update on the same Id.
        /// </summary>
        public bool InsertMode { get; set; }

        private string _title;
        public string Title
        {
            get { return _title; }
            set
            {
                // Equal values return early, so bindings are not notified again.
                if (value == _title)
                    return;
                _title = value;
                RaisePropertyChanged("Title");
            }
        }

        private string _firstName;
        /// <summary>
        /// Both validation overrides return "", so IsValid has no rules of its own here; any
        /// rejection comes from the base class, such as these Required attributes.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Properties.Resources), ErrorMessageResourceName = "ErrMsg_Required")]
        public string FirstName
        {
            get { return _firstName; }
            set
            {
                if (value == _firstName)
                    return;
                _firstName = value;
                RaisePropertyChanged("FirstName");
            }
        }

        private string _lastName;
        [Required(ErrorMessageResourceType = typeof(Properties.Resources), ErrorMessageResourceName = "ErrMsg_Required")]
        public string LastName
        {
            get { return _lastName; }
            set
            {
                if (value == _lastName)
                    return;
                _lastName = value;
                RaisePropertyChanged("LastName");
            }
        }

        private string _message;
        public string Message
        {
            get { return _message; }
            set
            {
                if (value == _message)
                    return;
                _message = value;
                RaisePropertyChanged("Message");
            }
        }

        public SurgeonEditorVM()
        {
            CmdOK = new RelayCommand(CmdOKExecute);
            CmdCancel = new RelayCommand(CmdCancelExecute);
        }

        // ----------------------------------------------------------------------------
        public ICommand CmdOK { get; }
        public void CmdOKExecute(object source)
        {
            if (!IsValid())
            {
                // The dialog stays open with the message and nothing is sent.
                Message = Properties.Resources.ErrMsg_InputHasErrors;
                return;
            }

            // Title may stay null; FirstName and LastName are trimmed without null checks, as
            // validation has already passed.
            SurgeonModelClient model = new SurgeonModelClient()
            {
                Id = Id,
                Title = Title?.Trim(),
                Firstname = FirstName.Trim(),
                Name = LastName.Trim(),
            };
            int result = InsertMode ? model.Create() : model.Update();
            // A negative result means failure; the error is shown and the dialog stays open for
            // another try.
            if (result < 0)
            {
                MainModel.Instance.HandleError(model.LastErrorMessage, model.LastErrorMessageDetails);
                return;
            }

            // Setting DialogResult closes the window; SurgeonsMainVM refreshes its list only on
            // this true result.
            if (source is Window dlg)
                dlg.DialogResult = true;
        }

        // ----------------------------------------------------------------------------
        public ICommand CmdCancel { get; }
        public void CmdCancelExecute(object source)
        {
            // Without a Window as the parameter, nothing happens; a confirmed cancel closes
            // without DialogResult true, so the caller does not refresh.
            if (source is Window window)
            {
                LocalizationHelper lh = new LocalizationHelper();
                if (DialogMessage.Show(Application.Current.MainWindow, lh.QuestionAbortEdit, lh.CaptionAttention,
                        MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    window.Close();
            }
        }

        // ----------------------------------------------------------------------------
        public override string OnValidateProperty(string propertyName)
        {
            return "";
        }

        public override string OnValidateObject()
        {
            return "";
        }
    }
}
