/*
 * Keeps application-wide state in one lazily created instance: typist and surgeon lists fetched on
 * first access as JSON commands through EprdEditServiceHelper, a key list of code tables, a
 * default read from app settings, and the most recent error. Keys stay null until InitKeys
 * succeeds, and until then UpdateKeys, GetKeyCodes and GetKeyDescription return early, null or "".
 * The HandleError overloads record time, text and details, write a trace line and show a modal
 * dialog on the UI thread, and ShowLastError later displays what was recorded. Failed typist or
 * surgeon fetches throw instead of going through HandleError.
 */
using SolveVex.Helper;
using SolveVex.Models.Shared;
using SolveVex.Properties;
using SolveVex.Views.Shared;
using EprdEditServiceContracts;
using EprdEditServiceContracts.CommandModels;
using Newtonsoft.Json;
using System;
using System.Configuration;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;
using xprocs;
using System.Windows;
using System.Windows.Controls;

namespace SolveVex.Models
{
    /// <summary>
    /// Shared model reached through Instance; the private constructor means callers cannot create a
    /// second one.
    /// </summary>
    public class MainModel
    {
        #region Member Variables
        // Singleton instance
        private static MainModel _instance;
        /// <summary>
        /// Null means "not loaded yet"; the Typists and Surgeons getters use this to trigger a
        /// fetch on first access.
        /// </summary>
        private List<TypistModel> _typists = null;
        private List<SurgeonModel> _surgeons = null;
        #endregion

        #region Singleton and Private Constructor for singleton

        public static MainModel Instance
        {
            get
            {
                // The instance is created on first access, so the constructor's configuration read
                // and any error box it shows happen at that moment.
                if (_instance == null)
                {
                    _instance = new MainModel();
                }
                return _instance;
            }
        }

        private MainModel()
        {
            GetDefaultValues();
        }

        public void UpdateTypists()
        {
            JsonCommand command = new JsonCommand("GET_TYPISTS", 1);
            string filterStr = "";
            command.Param = JsonConvert.SerializeObject(filterStr);

            JsonResult result = EprdEditServiceHelper.ExecuteCommand(command);

            // Any non-zero status throws with the service message and details, leaving _typists as
            // it was, so a failed first load leaves it null and the next Typists access tries
            // again.
            if (result.Status != 0)
            {
                throw new Exception("Fehler beim Abruf von Erfassern:\r\n " +
                            result.Message + "\r\n" + result.Details);
            }

            // A null Param also leaves the old list in place, so Typists can still return null
            // after a call that did not throw.
            if (result.Param != null)
            {
                _typists = JsonConvert.DeserializeObject<List<TypistModel>>(result.Param);
            }
        }

        public void UpdateSurgeons()
        {
            JsonCommand command = new JsonCommand("GET_SURGEONS", 1);
            string filterStr = "";
            command.Param = JsonConvert.SerializeObject(filterStr);

            JsonResult result = EprdEditServiceHelper.ExecuteCommand(command);

            // Same failure rule as UpdateTypists: _surgeons keeps its previous value and the
            // exception reaches the caller.
            if (result.Status != 0)
            {
                throw new Exception("Fehler beim Abruf von Operateuren:\r\n " +
                            result.Message + "\r\n" + result.Details);
            }

            if (result.Param != null)
            {
                _surgeons = JsonConvert.DeserializeObject<List<SurgeonModel>>(result.Param);
            }
        }
        #endregion



        #region Public properties

        public DateTime LastErrorDT { get; set; }

        public string LastError { get; set; }

        public string LastErrorDetails { get; set; }

        public KeyListModel Keys { get; private set; } = null;

        public string EndoCertEingriffDefault { get; set; } = null;

        /// <summary>
        /// Exceptions from UpdateTypists pass through this getter to whoever reads the property.
        /// </summary>
        public List<TypistModel> Typists
        {
            get
            {
                if (_typists == null)
                {
                    UpdateTypists();
                }
                return _typists;
            }
        }

        public List<SurgeonModel> Surgeons
        {
            get
            {
                if (_surgeons == null)
                {
                    UpdateSurgeons();
                }
                return _surgeons;
            }
        }
        #endregion

        /// <summary>
        /// Runs from the constructor; if reading the setting fails, the error is shown in a message
        /// box and EndoCertEingriffDefault stays null.
        /// </summary>
        private void GetDefaultValues()
        {
            try
            {
                AppSettingsReader reader = new AppSettingsReader();
                EndoCertEingriffDefault = (string)reader.GetValue("EndoCertEingriffDefault", typeof(string));
            }
            catch (Exception e)
            {
                MessageBox.Show("Fehler beim Lesen der Default-Konfiguration.\r\n" + AppFunctions.GetExceptionText(e), "Fehler");
            }
        }

        #region Keys

        public void InitKeys()
        {
            KeyListModelClient model = new KeyListModelClient();
            // A negative Read result signals failure; Keys then keeps its previous value, which is
            // null if it was never loaded.
            if (model.Read() < 0)
            {
                HandleError(model.LastErrorMessage, model.LastErrorMessageDetails);
                return;
            }

            // On success the whole key list is replaced by the freshly read client object.
            Keys = model;
        }

        /// <summary>
        /// Refreshes one entry that already exists in Keys and never adds a new one, so it does
        /// nothing until InitKeys has loaded the list.
        /// </summary>
        public void UpdateKeys(string keyFilter)
        {

            if (Keys == null)
            {
                return;
            }

            KeyListModelClient model = new KeyListModelClient
            {
                KeyNameFilter = keyFilter
            };

            if (model.Read() < 0)
            {
                HandleError(model.LastErrorMessage, model.LastErrorMessageDetails);
                return;
            }

            // If the filtered read returns no entries, the existing codes are kept unchanged
            // rather than emptied.
            if (model.Any())
            {
                // Only the first returned entry is used, even if the filter matched more than one.
                KeyValuePair<string, Dictionary<string, string>> newKeyCodes = model.First();

                // den KeyFilter im KeyList-Model suchen
                KeyValuePair<string, Dictionary<string, string>>[] kvPairs = Keys.Where(x => x.Key == keyFilter).ToArray();
                if (kvPairs.Any())
                {
                    KeyValuePair<string, Dictionary<string, string>> keyCodes = kvPairs.First();
                    // KeyCodes aktualiseren
                    keyCodes.Value.Clear();
                    foreach (var item in newKeyCodes.Value)
                    {
                        keyCodes.Value.Add(item.Key, item.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Fills the caller's selection when one is passed (cleared first) or a new one, with the
        /// code/description pairs of keyName; an unknown keyName yields an empty selection, but an
        /// unloaded Keys returns null and leaves keyList untouched.
        /// </summary>
        public KeyCodesSelection GetKeyCodes(string keyName, KeyCodesSelection keyList = null)
        {
            if (Keys == null)
            {
                return null;
            }

            KeyCodesSelection result = keyList;
            if (result == null)
            {
                result = new KeyCodesSelection();
            }
            else
            {
                result.Clear();
            }

            KeyValuePair<string, Dictionary<string, string>>[] kvPairs = Keys.Where(x => x.Key == keyName).ToArray();
            if (kvPairs.Any())
            {
                KeyValuePair<string, Dictionary<string, string>> keyCodes = kvPairs.First();

                foreach (var item in keyCodes.Value)
                {
                    result.Add(new KeyValuePair<string, string>(item.Key, item.Value));
                }

            }

            return result;
        }

        /// <summary>
        /// Returns the description stored for keyCode under key, or "" when Keys is not loaded, the
        /// key is missing or the code is missing.
        /// </summary>
        public string GetKeyDescription(string key, string keyCode, bool withUpdate = false, string keyFilterForUpdate = "")
        {
            string result = "";

            // alle Keys update
            if (withUpdate)
            {
                // An empty filter reloads every key through InitKeys; otherwise only the named
                // entry is refreshed, and that entry need not be the one looked up by key.
                if (string.IsNullOrEmpty(keyFilterForUpdate))
                {
                    InitKeys();
                }
                else
                {
                    UpdateKeys(keyFilterForUpdate);
                }
            }

            if (Keys != null)
            {
                KeyValuePair<string, Dictionary<string, string>>[] kvPairs = Keys.Where(x => x.Key == key).ToArray();
                if (kvPairs.Any())
                {
                    KeyValuePair<string, string>[] kvPairsKeyCodes = kvPairs.First().Value.Where(x => x.Key == keyCode).ToArray();
                    if (kvPairsKeyCodes.Any())
                    {
                        return kvPairsKeyCodes.First().Value;
                    }
                }
            }

            return result;
        }
        #endregion

        #region Error Handling
        /// <summary>
        /// The dialog shows only a generic resource text; the message, error and details go to the
        /// trace and to the LastError fields for ShowLastError.
        /// </summary>
        public void HandleError(string message, string error, string details)
        {
            LastErrorDT = DateTime.Now;
            LastError = error;
            LastErrorDetails = details;
            Trace.WriteLine(AppFunctions.GetTraceMessage("ERROR", message + "\r\n" + error + "\r\n" + details));
            // Dispatcher.Invoke runs the dialog on the UI thread, so this overload can be called
            // from a worker thread, which then waits until the dialog is closed.
            Application.Current.Dispatcher.Invoke(() =>
            {
                DialogMessage dlg = new DialogMessage(Application.Current.MainWindow,
                                                      Resources.ErrMsg_ErrorOccures,
                                                      Resources.Caption_Attention,
                                                      MessageBoxButton.OK,
                                                      MessageBoxImage.Error);
                dlg.ShowDialog();
            });
        }

        public void HandleError(string message, string error)
        {
            LastErrorDT = DateTime.Now;
            LastError = error;
            // Details are reset to "" so details from an earlier error do not show up alongside
            // this one.
            LastErrorDetails = "";
            Trace.WriteLine(AppFunctions.GetTraceMessage("ERROR", message + "\r\n" + error));
            Application.Current.Dispatcher.Invoke(() =>
            {
                DialogMessage dlg = new DialogMessage(Application.Current.MainWindow,
                    Resources.ErrMsg_ErrorOccures,
                    Resources.Caption_Attention,
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
                dlg.ShowDialog();
            });
        }

        public void HandleError(string message, Exception e)
        {
            LastErrorDT = DateTime.Now;
            // Here the message becomes LastError and the formatted exception text becomes the
            // details.
            LastError = message;
            LastErrorDetails = AppFunctions.GetExceptionText(e);
            Trace.WriteLine(AppFunctions.GetTraceMessage("ERROR", LastError + "\r\n" + LastErrorDetails));
            Application.Current.Dispatcher.Invoke(() =>
            {
                DialogMessage dlg = new DialogMessage(Application.Current.MainWindow,
                    Resources.ErrMsg_ErrorOccures,
                    Resources.Caption_Attention,
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
                dlg.ShowDialog();
            });
        }

        /// <summary>
        /// Unlike HandleError, this builds its dialogs directly without going through the
        /// dispatcher.
        /// </summary>
        public void ShowLastError()
        {
            // An empty or null LastError means nothing has been recorded, so an information box is
            // shown instead.
            if (String.IsNullOrEmpty(LastError))
            {
                DialogMessage dlgInfo = new DialogMessage(Application.Current.MainWindow,
                    "Es ist kein aktueller Fehler vorhanden.",
                    Resources.Caption_LastError,
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);
                dlgInfo.ShowDialog();
            }
            else
            {
                // Layout is the recorded time as day.month.year and 24-hour time, then the error
                // text, then a "Details:" section, separated by blank lines.
                string msg = $"Fehlerzeitpunkt: {LastErrorDT:dd.MM.yyyy HH:mm:ss}\r\n\r\n{LastError}\r\n\r\nDetails:\r\n{LastErrorDetails}";
                DialogMessage dlg = new DialogMessage(Application.Current.MainWindow,
                                                      msg,
                                                      Resources.Caption_LastError,
                                                      MessageBoxButton.OK,
                                                      MessageBoxImage.Warning);
                dlg.ShowDialog();
            }
        }
        #endregion


        #region Test Methods
        /// <summary>
        /// Steps the shared progress indicator from 1 to 100 with a 100 ms pause between steps,
        /// blocking the calling thread for about ten seconds.
        /// </summary>
        public void TestAction(object paramObj)
        {
            ProgressHelper progress = ProgressHelper.GetInstance();
            for (int i = 1; i <= 100; i++)
            {
                progress.SetProgress(i);
                Thread.Sleep(100);
            }
        }
        #endregion
    }
}
