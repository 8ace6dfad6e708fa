using System;
using System.Windows.Data;
using System.Windows;
using System.Windows.Controls;

namespace CallaRel.Pages
{
    /// <summary>
    /// Converts a value to its string representation
    /// </summary>
    public class ObjectToStringConverter : IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// Modifies the source data before passing it to the target for display in the UI.
        /// </summary>        
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null value yields null.
            return value == null ? null : value.ToString();
        }

        /// <summary>
        /// Modifies the target data before passing it to the source object.  This method is called only in System.Windows.Data.BindingMode.TwoWay bindings.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new InvalidOperationException("Converter cannot convert back.");

        }

        /// <summary>
        /// Part of no conversion; Convert never reads it.
        /// </summary>
        public bool InvertVisibility { get; set; }

        #endregion
    }
}
