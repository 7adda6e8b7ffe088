// The launcher's enums. Names sent with ToString() are part of the protocol.
public enum LAUNCHER_STATE_TYPE
{
    _BEGIN,
    VERSIONFILE_CHECK,
    DOWNLOAD_VERSION,
    DOWNLOAD_VERSIONING,
    DOWNLOAD_CLIENTDATA,
    DOWNLOAD_CLIENTDATAING,
    VERSION_CONFIRM,
    LAUNCHER_UPDATEDOWNLOAD,
    LAUNCHER_UPDATEPATCH,
    DOWNLOAD_OPTIONLIST,
    DOWNLOAD_OPTIONLISTING,
    OPTION_CONFIRM,
    BUNDLE_CHECK,
    BUNDLE_CHECKING,
    BUNDLE_DOWNLOAD,
    BUNDLE_DOWNLOADING,
    BUNDLE_COMPLETE,
    LAUNCHER_START,
    _END,
}

public enum LOGIN_STATETYPE { LOGIN_IDCHECK, LOGIN_USB, LOGIN_LOCALSERVER }

public enum UI_TYPE { MAIN, SIMULATOR, ASSETBUNDLEDOWN, NEWLAUNCHERDOWN, WARNINGKEYLOK }

public enum UI_VIEW { Expansion, Reduction }

// An option's category is its id / 1000 (Option.GetCategory).
public enum OPTION_CATEGORY
{
    /// <summary>
    /// Each value is fixed because Option.GetCategory casts id / 1000 straight to this enum: id
    /// 8003 gives Sensor, an id below 1000 gives None, and 11000 or more gives a number with no
    /// name.
    /// </summary>
    None = 0,
    Map = 1,
    EgoVehicle = 2,
    SurroundVehicle = 3,
    Pedestrian = 4,
    Obstacle = 5,
    /// <summary>
    /// Network, Sensor and ScenarioEtc have no case in MData.Create, so their rows load as plain
    /// MData.
    /// </summary>
    Network = 6,
    Function = 7,
    Sensor = 8,
    ScenarioEtc = 9,
    MovingObject = 10,
}

public enum LOG_LEVEL { LEVEL0, LEVEL1, LEVEL2, LEVEL3, LEVEL4 }

public enum LAUNCHER_STATUS2 { ASSET_DOWN_ING, SIMULATORQUITSUCCES }

public enum LAUNCHER_STAGE { LOGIN_SUCCESS }

public enum LAUNCHER_COMMAND { SIMULATOR_EXE }

public enum CONTROL_RESULT { success, No_simulator_installed }

public enum PLATFORM { LAUNCHER }

// A USB key's licence tier: its minor number (CommonFunc.GetUSBLicense).
public enum UsbOption_SUBCATEGORY { NONE = 0, STANDARD = 1, MASTER = 2 }

public enum UIControl_Type { SELECT }
