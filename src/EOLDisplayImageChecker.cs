using System;
using System.Windows.Data;
using System.Windows;
using System.Windows.Controls;
using System.Globalization;
using System.Windows.Media;


using VDT.BasicApplicationLayer.IO.Logging; 

namespace CallaRel.Pages
{
    /// <summary>
    /// Image Converter Klasse
    /// </summary>
    public class EOLDisplayImageChecker : IMultiValueConverter
    {

        #region IMultiValueConverter-Member
        /// <summary>
        /// Converter
        /// </summary>
        /// <param name="values"> Liste mit  Argumenten
        /// values[0]-> bool is Konfigurated
        /// values[1]-> bool is Locked</param>
        /// <param name="targetType"> DependencyProperty, auf die das Objekt gesetzt wird</param>
        /// <param name="parameter">Optional</param>
        /// <param name="culture">Kultur</param>
        /// <returns>Bild für den Zustand der Steuerung</returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // values[0]-> bool is Konfigurated
            // values[1]-> bool is Locked

            try
            {
                // The locked check runs first, so a unit that is both locked and configured shows
                // the locked icon.
                if ((bool)values[1] == true)
                {
                    // Locked
                    Image img = new Image();
                    // A fresh Image is created only to reach FindResource; it returns the resource
                    // itself, so the same shared drawing is handed back each time.
                    img.Source = (DrawingImage)img.FindResource("ECUIconLocked");
                    return img.Source;
                }

                // Only reached when the unit is not locked; configured wins over the default icon.
                if ((bool)values[0] == true)
                {
                    // Konfiguriert
                    Image img = new Image();
                    img.Source = (DrawingImage)img.FindResource("ECUIconConfigurated");
                    return img.Source;
                }

                // Nicht Konfiguriert
                Image img2 = new Image();
                img2.Source = (DrawingImage)img2.FindResource("ECUIconDefault");
                return img2.Source;
            }
            catch (Exception exception)
            {
                // Any failure, such as a missing or non-bool value or an unresolved resource, is
                // logged and falls back to the default icon instead of breaking the binding.
                new Logger().Log(exception); 
                Image img = new Image();
                img.Source = (DrawingImage)img.FindResource("ECUIconDefault");
                return img.Source;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // The icon only flows from the state to the view; converting back is not supported and
            // throws.
            throw new NotImplementedException();
        }
        #endregion
    }
}
