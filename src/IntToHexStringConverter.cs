/*
 * A WPF value converter that shows an int as an uppercase hex string and parses such a string back
 * into an int.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using VDT.BasicApplicationLayer.Converter;
using VDT.BasicApplicationLayer.Defines;
using VDT.BasicApplicationLayer.IO.Logging;

namespace CallaRel.Pages {
  public class IntToHexStringConverter : IValueConverter {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
      // The value must be an int, because nothing here catches a failed cast. There is no padding:
      // 255 becomes "0xFF" and 10 becomes "0xA".
      return "0x" + ((int)value).ToString("X");
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
      try {
        // The string is parsed as big-endian hex. An error result, a "not available" result, or
        // any exception all make the method return 24.
        int t = Converter.strHex2Int32((string)value, Endian.BigEndian, false);
        if (t != Constants.i32Error && t != Constants.i32NotAvailable) {
          return t;
        } else {
          return 24;
        }
      }

      catch (Exception exc) {
        Logger logger = new Logger();
        logger.Log(exc);
        return 24;
      }
    }
  }
}
