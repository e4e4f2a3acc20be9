using EPRDCommon.WPF;
using SolveVex.Helper;
using SolveVex.Models;
using SolveVex.Models.Shared;
using SolveVex.Views.Shared;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using xprocs;

namespace SolveVex.ViewModels.Shared
{
    /// <summary>
    /// One of the four fixed roles with its code, shown as a check box in the user editor.
    /// </summary>
    public class UserRoleItem
    {
        public string Code { get; set; }
        public string Name { get; set; }
        public bool IsSelected { get; set; }
    }

    /// <summary>
    /// Dialog model for creating or editing one user: display name, unique user name, password
    /// (entered twice, stored as salted hash) and roles.
    /// </summary>
    public class UserEditorVM : EPRDCommon.WPF.ViewModelBase
    {
        /// <summary>
        /// A new user gets a fresh GUID as its Id; editing overwrites it with the stored Id.
        /// </summary>
        public string Id { get; set; } = Guid.NewGuid().ToString();
        public bool InsertMode { get; set; }
        public int Locked { get; set; }
        /// <summary>
        /// Stored hash of an edited user; sent again when no new password is entered.
        /// </summary>
        public string StoredPassword { get; set; }

        private string _displayName;
        [Required(ErrorMessageResourceType = typeof(Properties.Resources), ErrorMessageResourceName = "ErrMsg_Required")]
        public string DisplayName
        {
            get { return _displayName; }
            set
            {
                if (value == _displayName)
                    return;
                _displayName = value;
                RaisePropertyChanged("DisplayName");
            }
        }

        private string _userName;
        [Required(ErrorMessageResourceType = typeof(Properties.Resources), ErrorMessageResourceName = "ErrMsg_Required")]
        public string UserName
        {
            get { return _userName; }
            set
            {
                if (value == _userName)
                    return;
                _userName = value;
                RaisePropertyChanged("UserName");
            }
        }

        /// <summary>
        /// Set from the password boxes by the window's code-behind.
        /// </summary>
        public string Password { get; set; }
        public string PasswordRepeat { get; set; }

        public List<UserRoleItem> Roles { get; } = new List<UserRoleItem>
        {
            new UserRoleItem { Code = "1", Name = "Admin" },
            new UserRoleItem { Code = "2", Name = "Arzt" },
            new UserRoleItem { Code = "3", Name = "Erfasser" },
            new UserRoleItem { Code = "4", Name = "Aufnehmender" },
        };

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

        public UserEditorVM()
        {
            CmdOK = new RelayCommand(CmdOKExecute);
            CmdCancel = new RelayCommand(CmdCancelExecute);
        }

        // ----------------------------------------------------------------------------
        public ICommand CmdOK { get; }
        public void CmdOKExecute(object source)
        {
            try
            {
                Message = "";
                if (!IsValid())
                {
                    Message = string.IsNullOrEmpty(Error) ? Properties.Resources.ErrMsg_InputHasErrors : Error;
                    return;
                }

                // The user name must not belong to another user.
                TypistModelClient existing = new TypistModelClient() { User = UserName.Trim() };
                if (existing.Read() < 0)
                {
                    MainModel.Instance.HandleError(existing.LastErrorMessage, existing.LastErrorMessageDetails);
                    return;
                }
                if (!string.IsNullOrEmpty(existing.Id) && existing.Id != Id)
                {
                    Message = Properties.Resources.ErrMsg_UserExists;
                    return;
                }

                // A newly entered password is sent as salted hash; an empty one keeps the stored hash.
                TypistModelClient model = new TypistModelClient()
                {
                    Id = Id,
                    Name = DisplayName.Trim(),
                    User = UserName.Trim(),
                    Locked = Locked,
                    Password = string.IsNullOrEmpty(Password) ? StoredPassword : CipherFunctions.CreateSaltedMD5Hash(Password),
                };
                foreach (UserRoleItem role in Roles.Where(x => x.IsSelected))
                    model.RoleCodes.Add(role.Code, role.Name);

                int result = InsertMode ? model.Create() : model.Update();
                if (result < 0)
                {
                    MainModel.Instance.HandleError(model.LastErrorMessage, model.LastErrorMessageDetails);
                    return;
                }

                if (source is Window dlg)
                    dlg.DialogResult = true;
            }
            catch (Exception ex)
            {
                MainModel.Instance.HandleError("Fehler beim Speichern eines Benutzers.", ex);
            }
        }

        // ----------------------------------------------------------------------------
        public ICommand CmdCancel { get; }
        public void CmdCancelExecute(object source)
        {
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
            // A new user needs a password; an edited one keeps his stored hash when both fields
            // stay empty. Passwords are at most 20 characters (as the login accepts).
            if (InsertMode && string.IsNullOrEmpty(Password))
                return Properties.Resources.ErrMsg_PasswordRequired;
            if ((Password ?? "") != (PasswordRepeat ?? ""))
                return Properties.Resources.ErrMsg_PwdsMustMatch;
            if (!string.IsNullOrEmpty(Password) && Password.Length > 20)
                return Properties.Resources.ErrMsg_InvalidPassword;
            return "";
        }
    }
}
