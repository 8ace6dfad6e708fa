/*
 * Defines the button sets, icons and results for the application's custom message box, each member
 * with a fixed integer value.
 */
namespace CallaRel.VDTMessageBox {
  public enum VDTMessageBoxButtons {
    YesNo = 0,
    YesNoCancel = 1,
    OKCancel = 2,
    OKClose = 3,
    OK = 4,
    Close = 5,
    OverwriteAppendCancel = 6
  }

  public enum VDTMessageBoxImage {
    Information = 0,
    Question = 1,
    Error = 2,
    OK = 3,
    Alert = 4,
    Default = 5
  }

  public enum VDTMessageBoxResult {
    Yes = 0,
    No = 1,
    Ok = 2,
    Cancel = 3,
    Close = 4,
    Overwrite = 5,
    Append = 6
  }
}
