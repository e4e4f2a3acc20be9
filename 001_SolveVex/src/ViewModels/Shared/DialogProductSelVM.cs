/*
 * Backs a dialog in which the user picks one product from a list. Setting Products preselects the
 * first entry. CmdOK closes the window passed as parameter with DialogResult true, but only while
 * a row is selected, and CmdCancel closes it with false. The caller reads SelectedRow afterwards.
 */
using EPRDCommon.WPF;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using EprdEditServiceContracts.CommandModels;

namespace SolveVex.ViewModels.Shared
{
    /// <summary>
    /// DialogProductSelVM ist die VM für den Produkt-Auswahl-Dialog.
    /// </summary>
    public class DialogProductSelVM : ViewModelBase
    {
        #region Bindable properties

        /// <summary>
        /// A plain auto-property without change notification, so a title set after the view has
        /// bound does not reach it.
        /// </summary>
        public string Title { get; set; }

        private List<ProductModel> _products;
        public List<ProductModel> Products
        {
            get => _products; 
            set
            {
                // Reference comparison: assigning the same list instance again, even after its
                // contents have changed, neither resets the selection nor notifies the view.
                if (ReferenceEquals(_products, value)) return;
                _products = value;
                // A null or empty list clears the selection.
                SelectedRow = _products != null && _products.Any() ? _products[0] : null;
                // SelectedRow raises its own notification before Products does.
                RaisePropertyChanged(nameof(Products));
            }
        }

        private ProductModel _selectedRow;
        public ProductModel SelectedRow
        {
            get => _selectedRow;
            set
            {
                if (ReferenceEquals(_selectedRow, value)) return;
                _selectedRow = value;
                RaisePropertyChanged(nameof(SelectedRow));
            }
        }

        #endregion

        //==========================================

        #region Constructor

        public DialogProductSelVM()
        {
            CmdOK = new RelayCommand(CmdOKExecute);
            CmdCancel = new RelayCommand(CmdCancelExecute);
        }

        #endregion

        //==========================================

        #region OnValidateProperty

        public override string OnValidateProperty(string propertyName)
        {
            return "";
        }
        #endregion

        #region OnValidateObject

        public override string OnValidateObject()
        {
            return "";
        }

        #endregion


        //==========================================

        #region Commands

        // OK

        public ICommand CmdOK { get; private set; }
        /// <summary>
        /// Without a selection, for example after an empty list was set, OK does nothing and the
        /// dialog stays open.
        /// </summary>
        public void CmdOKExecute(object source)
        {

            // If nothing is selected: Ignore
            if (SelectedRow == null) return;

            // Dialog result "true"
            if (source is System.Windows.Window w)
                w.DialogResult = true;
        }


        // Cancel

        public ICommand CmdCancel { get; private set; }
        public void CmdCancelExecute(object source)
        {
            if (source is System.Windows.Window w)
                w.DialogResult = false;
        }

        #endregion
    }
}
