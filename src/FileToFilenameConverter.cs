/*
 * Turns a collection of file paths into a new collection that holds the distinct bare file names
 * of those paths that exist on disk. If anything fails, the error is logged and the input is
 * returned unchanged. ConvertBack passes its value through untouched.
 */
using System;
using System.Globalization;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Data;
using System.IO;

using VDT.BasicApplicationLayer.IO.Logging;

using ZenririxDiagnosticThemes;

namespace CallaRel.Pages
{
    public class FileToFileNameConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // If the value is not an ObservableCollection<object>, data is null and the loop
                // throws. The catch then returns the original value.
                ObservableCollection<object> data = value as ObservableCollection<object>;
                ObservableCollection<object> data2 = new ObservableCollection<object>();

                foreach (object item in data)
                {
                    // Non-string items become null, and File.Exists returns false for null, so
                    // they are skipped.
                    string text = item as string;
                    if (System.IO.File.Exists(text))
                    {
                        string fileName = Path.GetFileName(text);
                        // Names are compared without their folders, so "C:\a\x.txt" and
                        // "D:\b\x.txt" yield a single "x.txt".
                        if (!data2.Contains(fileName))
                        {
                            data2.Add(fileName);
                        }
                    }
                }
                return data2;
            }
            catch (Exception ex)
            {
                Logger logger = new Logger();
                logger.Log(ex);
                return value;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }

        #endregion
    }
}
