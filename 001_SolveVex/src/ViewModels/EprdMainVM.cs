/*
 * View model for a host area that shows one of three sub pages through ActiveSubPage. Each show
 * command looks up its page in _pageBuffer by a fixed key. On the first call it builds the page
 * with a new view model as DataContext, caches it and shows it; later calls show the same
 * instance, so page and view model state survive switching between pages. The constructor creates
 * the commands and then shows the cases page. Any exception raised while showing a page is passed
 * to the shared error handler.
 */
using SolveVex.Models;
using EPRDCommon.WPF;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace SolveVex.ViewModels
{
    public class EprdMainVM : ViewModelBase
    {

       #region Bindings

        private DrawingImage _logo;
        public DrawingImage Logo
        {
            get
            {
                return this._logo;
            }
            set
            {
                this._logo = value;
                // The string must equal the property name, or bindings to Logo will not refresh.
                RaisePropertyChanged("Logo");
            }
        }

        private Page _activeSubPage;
        /// <summary>
        /// Bound content of the sub page area. It is assigned only after the chosen page exists, so
        /// a failed build leaves the previous page on screen.
        /// </summary>
        public Page ActiveSubPage
        {
            get
            {
                return this._activeSubPage;
            }
            set
            {
                this._activeSubPage = value;
                RaisePropertyChanged("ActiveSubPage");
            }
        }

        /// <summary>
        /// Holds one page per key for the lifetime of this view model. In each method the lookup
        /// and the Add use the same literal key, so a page is added only once. If the two keys
        /// differed, the second call would miss the lookup and Add would throw on the duplicate
        /// key.
        /// </summary>
        private Dictionary<string, Page> _pageBuffer = new Dictionary<string, Page>();


        #endregion

        public EprdMainVM()
        {
            // The cases command has no can-execute predicate, so it is available to every user.
            // The other two are limited by role.
            CmdShowCases = new RelayCommand(CmdShowCasesExecute);
            CmdShowRevocations = new RelayCommand(CmdShowRevocationsExecute, CmdShowRevocationsCanExecute);
            CmdShowSelfDisclosures = new RelayCommand(CmdShowSelfDisclosuresExecute, CmdShowSelfDisclosuresCanExecute);

            // Shows the cases page as soon as the view model exists. If building it throws, the
            // error is reported and ActiveSubPage stays null.
            CmdShowCasesExecute(this);
        }

        #region CmdShowCases

        public ICommand CmdShowCases
        {
            get;
        }

        public void CmdShowCasesExecute(object source)
        {
            try
            {
                Page localPage;

                if (_pageBuffer.TryGetValue("EprdCasesPage", out localPage))
                {
                    ActiveSubPage = localPage;
                }
                else
                {
                    var vmLocal = new Eprd.EprdCases.EprdCasesVM();

                    localPage = new Views.Eprd.EprdCases.EprdCasesPage()
                    {
                        DataContext = vmLocal
                    };

                    // The page is cached only after the view model and page were built without
                    // error, so a failed attempt caches nothing and the next call starts again.
                    _pageBuffer.Add("EprdCasesPage", localPage);
                    ActiveSubPage = localPage;
                }
            }
            catch (Exception ex)
            {
                MainModel.Instance.HandleError("Fehler beim Abruf der EPRD Fälle.", ex);
            }
        }

        #endregion

        #region CmdShowRevocations

        public ICommand CmdShowRevocations
        {
            get;
        }

        public void CmdShowRevocationsExecute(object source)
        {
            try
            {
                Page localPage;

                if (_pageBuffer.TryGetValue("EprdRevocationsPage", out localPage))
                {
                    ActiveSubPage = localPage;
                }
                else
                {
                    var vmLocal = new Bralador.BraladorRevocations.BraladorRevocationsVM();

                    localPage = new Views.Eprd.EprdRevocations.EprdRevocationsPage()
                    {
                        DataContext = vmLocal
                    };
                    
                    _pageBuffer.Add("EprdRevocationsPage", localPage);
                    ActiveSubPage = localPage;
                }
            }
            catch (Exception ex)
            {
                MainModel.Instance.HandleError("Fehler beim Abruf der EPRD Widerrufe.", ex);
            }
        }

        public bool CmdShowRevocationsCanExecute(object source)
        {
            // Can-execute predicate for the revocations command: true only for users in the Admin
            // or Arzt role.
            if (MainVM.Instance.IsUserInRole("Admin") || MainVM.Instance.IsUserInRole("Arzt"))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        #endregion

        #region CmdShowSelfDisclosures

        public ICommand CmdShowSelfDisclosures
        {
            get;
        }

        public void CmdShowSelfDisclosuresExecute(object source)
        {
            try
            {
                Page localPage;

                if (_pageBuffer.TryGetValue("EprdDisclosurePage", out localPage))
                {
                    ActiveSubPage = localPage;
                }
                else
                {
                    // Same pattern as the cases page: a new view model is bound to a new page, and
                    // both are kept through the cache.
                    var vmLocal = new Bralador.BraladorDisclosures.BraladorDisclosuresVM();

                    localPage = new Views.Eprd.EprdDisclosures.EprdDisclosuresPage()
                    {
                        DataContext = vmLocal
                    };
                    
                    _pageBuffer.Add("EprdDisclosurePage", localPage);
                    ActiveSubPage = localPage;
                }

            }
            catch (Exception ex)
            {
                MainModel.Instance.HandleError("Fehler beim Abruf der EPRD Selbstauskünfte.", ex);
            }
        }

        public bool CmdShowSelfDisclosuresCanExecute(object source)
        {
            // Same role rule as for revocations.
            if (MainVM.Instance.IsUserInRole("Admin") || MainVM.Instance.IsUserInRole("Arzt"))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        #endregion

        public override string OnValidateObject()
        {
            return "";
        }


        public override string OnValidateProperty(string propertyName)
        {
            return "";
        }
    }
}
