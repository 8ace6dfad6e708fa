/*
 * Pairs a display name with a KWP baud rate value.
 */
using VDT.BasicApplicationLayer.Settings;

namespace CallaRel.Pages {
  public class BaudrateHelper {
    public string Name {
      get;
      set;
    }

    public KWPBaudrate Baudrate {
      get;
      set;
    }
  }
}
