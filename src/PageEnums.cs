/*
 * Declares the enumerations the pages use for source addresses, digital IO phases, event, lamp,
 * relay and solenoid states, and test variants. Some members carry Description attributes that
 * hold display text.
 */
using System.ComponentModel;

namespace CallaRel.Pages {
  /// <summary>
  /// The numbers match the hex in the names: 3 is 03h, and 16 is 0x10.
  /// </summary>
  public enum DM1SourceAddresses {
    [Description("Src. transmission")]
    sAdr03h = 3,
    [Description("Src. retarder")]
    sAdr10h = 16
  }

  /// <summary>
  /// Numbering starts at 1, so default(DigitalIOStates), which is 0, matches no named member.
  /// </summary>
  public enum DigitalIOStates {
    readEOL = 1,
    readDataset = 2,
    pollData = 3
  }

  public enum EventStates {
    active = 0,
    passive = 1
  }

  public enum FeatureAvailable {
    Unknown = 0,
    Available = 1,
    NotAvailable = 2
  }

  /// <summary>
  /// NotDefined is the only named member, so any other value is an unnamed number.
  /// </summary>
  public enum FlashLampStates {
    NotDefined = 255
  }

  public enum LampStates {
    LampOn = 0,
    LampOff = 1,
    NotUsed = 2,
    NotAvailable = 3
  }

  public enum RelaisState {
    NotEvaluated = 0,
    OK = 1,
    ERROR = 2
  }

  /// <summary>
  /// The unknown member has the value 10, and members declared after it continue from 11.
  /// </summary>
  public enum SolenoidCoils {
    SK = 0,
    DK = 1,
    EK = 2,
    PB = 3,
    WP = 4,
    WR = 5,
    EO = 6,
    TB = 7,
    RBG = 8,
    RBK = 9,
    unknown = 10,
    EKM = 11,
    DKM = 12,
    SKM = 13,
    PBM = 14,
    RBKM = 15,
    TBM = 16
  }

  public enum SolenoidStateIcons {
    Idle = 0,
    OK = 1,
    Error = 2,
    NotAvailable = 3
  }

  /// <summary>
  /// Numbering starts at 1, so the default value 0 names no variant.
  /// </summary>
  public enum TestVariants {
    [Description("Send via DM1")]
    DirectCanMessage = 1,
    [Description("Simulate event")]
    EventMemorySimulation = 2,
    [Description("Delete event memory")]
    DeleteEventMemory = 3,
    [Description("Reset ECU")]
    ResetECU = 4
  }
}
