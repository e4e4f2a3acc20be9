using EPRDCommon.WPF;
using EprdEditServiceContracts;
using EprdEditServiceContracts.CommandModels;
using Newtonsoft.Json;
using SolveVex.Helper;
using SolveVex.Models;
using SolveVex.Views.Shared;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace SolveVex.ViewModels.Shared
{
    /// <summary>
    /// View model of the login page. A successful login fills the given MainVM (never
    /// MainVM.Instance, which may not be stored yet) and shows the EPRD data page.
    /// </summary>
    public class LoginVM : ViewModelBase
    {
        private readonly LoginPage _page;
        private readonly MainVM _main;

        private DrawingImage _logo;
        public DrawingImage Logo
        {
            get => _logo;
            set
            {
                _logo = value;
                RaisePropertyChanged(nameof(Logo));
            }
        }

        private string _userName = "";
        public string UserName
        {
            get => _userName;
            set
            {
                _userName = value;
                RaisePropertyChanged(nameof(UserName));
            }
        }

        public LoginVM(LoginPage page, MainVM main)
        {
            _page = page;
            _main = main;
            CmdLogin = new RelayCommand(CmdLoginExecute);
        }

        /// <summary>
        /// Sends LOGIN with the plain password. On success the user, the roles (a new dictionary,
        /// which refreshes the menu) and the key tables are loaded and the EPRD data page is shown.
        /// Otherwise the service's message is shown and false returned.
        /// </summary>
        public bool DoLogin(string user, string pwd)
        {
            JsonResult jr;
            try
            {
                jr = EprdEditServiceHelper.ExecuteCommand(new JsonCommand("LOGIN", 1)
                {
                    Param = JsonConvert.SerializeObject(new LoginModel { UserName = user, Password = pwd })
                });
            }
            catch (Exception e)
            {
                // e.g. the service cannot be reached
                MainModel.Instance.HandleError("Fehler bei der Anmeldung.", e);
                return false;
            }

            if (jr.Status != 0 || string.IsNullOrEmpty(jr.Param))
            {
                DialogMessage.Show(Application.Current.MainWindow, jr.Message, Properties.Resources.Caption_Login,
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }

            LoginResultModel login = JsonConvert.DeserializeObject<LoginResultModel>(jr.Param);
            _main.UserName = login.UserName;
            _main.UserId = login.UserId;
            _main.UserDisplayName = login.DisplayName;
            _main.UserRoles = new Dictionary<string, string>(login.Roles);
            // Nothing else loads the key tables the selections read.
            MainModel.Instance.InitKeys();
            _main.InitDisplayFor("EPRDMAIN");
            return true;
        }

        public ICommand CmdLogin { get; }

        /// <summary>
        /// Reads the password from the page's PasswordBox (it cannot be bound) and clears it after
        /// a failed login.
        /// </summary>
        public void CmdLoginExecute(object source)
        {
            if (!DoLogin(UserName, _page.pbPassword.Password))
            {
                _page.pbPassword.Clear();
            }
        }
    }
}
