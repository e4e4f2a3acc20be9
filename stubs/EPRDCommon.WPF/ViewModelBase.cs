// Stands in for the maker's MVVM library EPRDCommon.WPF (not available here): view-model base.
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;

namespace EPRDCommon.WPF
{
    public abstract class ViewModelBase : INotifyPropertyChanged, IDataErrorInfo
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected ViewModelBase()
        {
        }

        public void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Rule for one property; null or "" = valid.
        /// </summary>
        public virtual string OnValidateProperty(string propertyName)
        {
            return "";
        }

        /// <summary>
        /// Rule for the whole object; null or "" = valid.
        /// </summary>
        public virtual string OnValidateObject()
        {
            return "";
        }

        /// <summary>
        /// First DataAnnotations error of the property, else the result of OnValidateProperty.
        /// </summary>
        public string this[string propertyName]
        {
            get
            {
                var prop = GetType().GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance);
                if (prop != null && prop.GetIndexParameters().Length == 0
                    && prop.GetCustomAttributes(typeof(ValidationAttribute), true).Any())
                {
                    var results = new List<ValidationResult>();
                    var context = new ValidationContext(this, null, null) { MemberName = propertyName };
                    if (!Validator.TryValidateProperty(prop.GetValue(this), context, results))
                        return results[0].ErrorMessage;
                }
                return OnValidateProperty(propertyName);
            }
        }

        /// <summary>
        /// Result of OnValidateObject once all property rules pass, else "".
        /// </summary>
        public string Error
        {
            get { return PropertiesValid() ? OnValidateObject() : ""; }
        }

        /// <summary>
        /// True when all property rules pass and then OnValidateObject is empty.
        /// </summary>
        public bool IsValid()
        {
            return PropertiesValid() && string.IsNullOrEmpty(OnValidateObject());
        }

        /// <summary>
        /// True when no public property has an error (attributes or OnValidateProperty). The
        /// object rule runs only after this, because object rules may rely on valid property
        /// values.
        /// </summary>
        private bool PropertiesValid()
        {
            foreach (var prop in GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (prop.GetIndexParameters().Length > 0 || prop.DeclaringType == typeof(ViewModelBase))
                    continue;
                if (!string.IsNullOrEmpty(this[prop.Name]))
                    return false;
            }
            return true;
        }
    }
}
