/*
 * Combines several bound values into one boolean for WPF multi-bindings: the result is true only
 * when every value is a bool true, so an unset value or a false makes it false, and an empty array
 * yields true.
 */
using System;
using System.Windows;
using System.Windows.Data;
using VDT.BasicApplicationLayer.IO.Logging;

namespace CallaRel.Pages
{
    public class MultiBoolAND : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                bool res = true;
                foreach (object item in values)
                {
                    if (item.Equals(DependencyProperty.UnsetValue))
                    {
                        res = false;
                    }
                    else if ((bool)item == false)
                    {
                        res = false;
                    }
                }

                return res;
            }
            catch (Exception ex)
            {
                // A null item, or an item that is not a bool, throws in the loop above; the
                // converter then logs it and reports false instead of failing the binding.
                new Logger().Log(ex);

                return false;
            }
        }

        /// <summary>
        /// not supported
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
