/*
 * Converts a DIWAECUSwitchStates value to a checkbox boolean for WPF bindings and back, with
 * checked meaning Disabled. Unknown and any other state show as unchecked, so writing back false
 * turns them into Enabled.
 */
namespace CallaRel.Pages
{
  using System;
  using System.Globalization;
  using System.Windows.Data;
  using VDT.BasicApplicationLayer.IO.Logging;
  using VDT.DiagnosticLayer.SPconfiguration;

  /// <seealso cref="System.Windows.Data.IValueConverter" />
  public class DIWAECUSwitchStatesToCheckStateConverter : IValueConverter
  {
    /// <param name="value">The value.</param>
    /// <param name="targetType">Type of the target.</param>
    /// <param name="parameter">The parameter.</param>
    /// <param name="culture">The culture.</param>
    public object Convert(Object value, Type targetType, object parameter, CultureInfo culture)
    {
      try
      {
        // The unboxing cast throws for null or for a value that is not this enum, and that case
        // goes to the catch below.
        switch (((DIWAECUSwitchStates)value))
        {
          case DIWAECUSwitchStates.Disabled:
            return true;
          case DIWAECUSwitchStates.Enabled:
            return false;
          case DIWAECUSwitchStates.Unknown:
          default:
            return false;
        }
      }
      catch (Exception ex)
      {
        new Logger().Log(ex);
        // The binding gets the unconverted input back instead of a bool.
        return value;
      }
    }

    /// <param name="value">The value.</param>
    /// <param name="targetType">Type of the target.</param>
    /// <param name="parameter">The parameter.</param>
    /// <param name="culture">The culture.</param>
    public object ConvertBack(Object value, Type targetType, object parameter, CultureInfo culture)
    {
      try
      {

        // A null or non-bool value throws here and yields Error instead.
        if ((bool)value)
        {
          return DIWAECUSwitchStates.Disabled;
        }

        return DIWAECUSwitchStates.Enabled;
      }
      catch (Exception ex)
      {
        new Logger().Log(ex);
        return DIWAECUSwitchStates.Error;
      }
    }
  }
}
