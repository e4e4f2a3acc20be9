/*
 * Abstract base for the search panels. It holds paging state, three field/value filter pairs and a
 * result collection with its counts, and every property raises PropertyChanged so WPF bindings
 * follow it. Derived classes implement Search to run the query and fill these properties. The
 * constructor seeds the three field selectors. SearchHeader is computed from MaxRowsPerPage and a
 * resource caption, so the setters that affect it re-announce it. Both validation overrides return
 * an empty string, so a search group never reports validation errors.
 */
using EPRDCommon.WPF;
using SolveVex.Models;
using EprdEditServiceContracts.CommandModels;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;

namespace SolveVex.ViewModels
{
    public abstract class SearchGroupBaseVM : EPRDCommon.WPF.ViewModelBase
    {
        /// <summary>
        /// Page size defaults to 50 rows; SearchHeader shows this number.
        /// </summary>
        private int _maxRowsPerPage = 50;
        private int _filteredRowsCount;
        private int _selectPage = 1;
        private int _maxPage = 1;


        public int MaxRowsPerPage
        {
            get { return _maxRowsPerPage; }
            set
            {
                // No equality guard, so assigning the current value still notifies. SearchHeader
                // is raised too because its text is formatted from this value.
                _maxRowsPerPage = value;
                RaisePropertyChanged(nameof(MaxRowsPerPage));
                RaisePropertyChanged(nameof(SearchHeader));
            }
        }

        public int SelectPage
        {
            get { return _selectPage; }
            set
            {
                // The value is stored as given and raised on every assignment, even when
                // unchanged.
                _selectPage = value;
                RaisePropertyChanged(nameof(SelectPage));
            }
        }

        public int MaxPage
        {
            get { return _maxPage; }
            set
            {
                _maxPage = value;
                RaisePropertyChanged(nameof(MaxPage));
                // SearchHeader is computed from MaxRowsPerPage; it is re-announced here as well.
                RaisePropertyChanged(nameof(SearchHeader));
            }
        }

        public int FilteredRowsCount
        {
            get { return _filteredRowsCount; }
            set
            {
                // Like the other paging setters, this notifies on every assignment, whether or not
                // the count changed.
                _filteredRowsCount = value;
                RaisePropertyChanged(nameof(FilteredRowsCount));
            }
        }

        // --------------------------------------------------------------------

        public SearchGroupBaseVM(string searchField1 = "", string searchField2 = "", string searchField3 = "")
        {
            // Assigning through the properties raises PropertyChanged for each field. Because the
            // backing fields start as null, even the default "" differs from them and notifies.
            SearchField1 = searchField1;
            SearchField2 = searchField2;
            SearchField3 = searchField3;
        }

        /// <summary>
        /// Implemented by derived classes to run the query and populate the result properties.
        /// ArticlesVM calls it at construction and after each successful edit, and it ignores the
        /// returned bool.
        /// </summary>
        public abstract bool Search();

        public string SearchHeader
        {
            get
            {
                // The resource caption's format placeholder receives MaxRowsPerPage. With the
                // default of 50, the header shows 50.
                return string.Format(Properties.Resources.Caption_SearchResult, MaxRowsPerPage);
            }
        }

        #region Filter
        /// <summary>
        /// Plain auto-property without notification. Replacing the instance after the view has
        /// bound to it does not update the view.
        /// </summary>
        public SearchFilterModel SearchFieldList { get; set; }

        // Filter Controls
        private string _searchField1;
        public string SearchField1
        {
            get
            {
                return _searchField1;
            }
            set
            {
                // Ordinary string equality is case-sensitive. Setting "abc" over "abc" raises
                // nothing, but setting "ABC" over "abc" does.
                if (_searchField1 == value)
                {
                    return;
                }
                _searchField1 = value;
                // The property name is passed as a string literal, so renaming the property also
                // requires changing this text. The same applies to the other filter setters.
                this.RaisePropertyChanged("SearchField1");
            }
        }

        private string _searchValue1;
        public string SearchValue1
        {
            get
            {
                return _searchValue1;
            }
            set
            {
                if (_searchValue1 == value)
                {
                    return;
                }
                _searchValue1 = value;
                this.RaisePropertyChanged("SearchValue1");
            }
        }

        private string _searchField2;
        public string SearchField2
        {
            get
            {
                return _searchField2;
            }
            set
            {
                if (_searchField2 == value)
                {
                    return;
                }
                _searchField2 = value;
                this.RaisePropertyChanged("SearchField2");
            }
        }

        private string _searchValue2;
        public string SearchValue2
        {
            get
            {
                return _searchValue2;
            }
            set
            {
                if (_searchValue2 == value)
                {
                    return;
                }
                _searchValue2 = value;
                this.RaisePropertyChanged("SearchValue2");
            }
        }

        private string _searchField3;
        public string SearchField3
        {
            get
            {
                return _searchField3;
            }
            set
            {
                if (_searchField3 == value)
                {
                    return;
                }
                _searchField3 = value;
                this.RaisePropertyChanged("SearchField3");
            }
        }

        private string _searchValue3;
        public string SearchValue3
        {
            get
            {
                return _searchValue3;
            }
            set
            {
                if (_searchValue3 == value)
                {
                    return;
                }
                _searchValue3 = value;
                this.RaisePropertyChanged("SearchValue3");
            }
        }
        #endregion

        #region Search Result
        private int _maxSearchResCount;
        /// <summary>
        /// The result counters have no equality guard and raise on every assignment.
        /// </summary>
        public int MaxSearchResCount
        {
            get
            {
                return _maxSearchResCount;
            }
            set
            {
                _maxSearchResCount = value;
                this.RaisePropertyChanged("MaxSearchResCount");
            }
        }

        private int _filteredSearchResCount;
        public int FilteredSearchResCount
        {
            get
            {
                return _filteredSearchResCount;
            }
            set
            {
                _filteredSearchResCount = value;
                this.RaisePropertyChanged("FilteredSearchResCount");
            }
        }

        private ObservableCollection<object> _searchResult;
        /// <summary>
        /// Typed as object so derived groups can hold any row type. Replacing the collection raises
        /// here, while adding or removing items is announced by the ObservableCollection itself.
        /// </summary>
        public ObservableCollection<object> SearchResult
        {
            get
            {
                return _searchResult;
            }
            set
            {
                _searchResult = value;
                this.RaisePropertyChanged("SearchResult");
            }
        }
        #endregion

        /// <summary>
        /// An empty string from these hooks means "no error" for the whole object and for every
        /// property.
        /// </summary>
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
