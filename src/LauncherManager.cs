/*
 * Runs a launcher's startup as a per-frame state machine. Update checks the license sources, then
 * UPDATE_STATE acts on lAUNCHER_STATE_TYPE and moves it through version download, launcher
 * self-update, option list and client data, bundle version check and bundle download, until
 * LAUNCHER_START. Download callbacks and S3Loader completions advance the state, while in-progress
 * values have no case and hold the machine still. Options parsed from a CSV list are kept per
 * category in m_userOptionListData and matched against resource data to choose what to fetch.
 * Later calls install, start, track and delete simulator builds under Project/Simulator, and
 * SaveProfile writes the account file KeylokUsbDataRead reads back.
 */
using AssetBundles;
using Solvotix.Launcher;
using RosBridgeClient;
using SFB;
using SimpleJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using Amazon.S3.Model;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using WebMsg;
using Debug = UnityEngine.Debug;

public class LauncherManager : Single.MonoSingleton<LauncherManager>
{
    /// <summary>
    /// Current step of the startup machine; UPDATE_STATE reads it every frame. Values such as
    /// DOWNLOAD_VERSIONING, DOWNLOAD_CLIENTDATAING or BUNDLE_CHECKING have no case there, so the
    /// machine idles until the download or S3Loader callback that owns the step sets the next
    /// value.
    /// </summary>
    public LAUNCHER_STATE_TYPE lAUNCHER_STATE_TYPE = LAUNCHER_STATE_TYPE._BEGIN;
    public bool m_bSimulatorInstalling;
    public bool m_bMgeoInstalling;

    public GameObject m_goDebugConsole;

    // User handle param ------------
    public LOGIN_STATETYPE LOGIN_STATE = LOGIN_STATETYPE.LOGIN_USB;
    public KeylokDriverWrapper m_keylokDriverWrapper;
    public LocalServer m_localServer;
    public string userVersionType = string.Empty;
    /// <summary>
    /// Download templates whose {0} UPDATE_STATE fills with its strType value; LauncherUpdaterURL
    /// also takes a platform token as {1}.
    /// </summary>
    const string versionURL = "https://assets.example/Common/{0}/version.txt";
    const string versionCsvURL = "https://assets.example/Common/{0}/optionList.csv";
    const string LauncherUpdaterURL = "https://assets.example/Asset/LauncherUpdater/{0}/LauncherUpdater_{1}.zip";

    /// <summary>
    /// Local paths below are appended to Application.dataPath, which is why each starts with a
    /// slash; VersionTxtPath caches the downloaded version file that VersionConfirm reads.
    /// </summary>
    const string VersionFolderPath = "/Version/";
    const string VersionTxtPath = VersionFolderPath+"version.txt";
    const string LauncherUpdaterFolderPath = @"/LauncherUpdater";
    /// <summary>
    /// Cached copy of the option CSV written by OptionListDown; OptionListConfirm reads it when no
    /// list was downloaded during this run.
    /// </summary>
    const string OptionCsvPath = VersionFolderPath + "optionList.byte";
    const string AccountInfoPath = VersionFolderPath + "AccountInfo.byte";

    /// <summary>
    /// The V2 account file holds encrypted profile data and is preferred by KeylokUsbDataRead;
    /// SaveProfile picks V1 or V2 from the simulator version.
    /// </summary>
    const string OptionCsvPathV2 = VersionFolderPath + "V2optionList.byte";
    const string AccountInfoPathV2 = VersionFolderPath + "V2AccountInfo.byte";

    /// <summary>
    /// Flag files holding a bool as text; VersionConfirm creates each with False when missing, and
    /// a True value turns off the matching automatic patch.
    /// </summary>
    const string NotAutoPatchTxtPath = VersionFolderPath + "NotAutoPatch.txt";
    const string NotRunnerPatchTxtPath = VersionFolderPath + "NotRunnerPatch.txt";
    /// <summary>
    /// Base URLs that S3 object keys are appended to when downloading project files and
    /// scenario-runner files.
    /// </summary>
    public const string DownLoadProjectURL = "https://assets.example/";
    public const string DownLoadRunnerURL = "https://runner.example/";

    public string ProjectPath = string.Empty;
    /// <summary>
    /// Credentials stored by SetIDPW; of the two, only PW is read later, by SaveProfile.
    /// </summary>
    string ID = string.Empty;
    string PW = string.Empty;

    public string m_strManualURL = "https://help.example/sim-standard-en/Installation.32999.html";

    public string m_strDiscordURL = "https://help.example/sim-standard-en/Installation.32999.html";

    /// <summary>
    /// DownloadingObject and m_CompleteAction are shared by DownLoadProject with a completion
    /// action and DownLoadFileSave: the first stores them, the second reads them when the bytes
    /// arrive, so only one such download should be in flight at a time or a later call replaces the
    /// name and callback used for an earlier one.
    /// </summary>
    S3Object DownloadingObject;
    S3Object StartObject;
    System.Action m_CompleteAction;
    /// <summary>
    /// Re-entry guard for RefreshList; set before the S3 listing starts and cleared in its
    /// completion callback.
    /// </summary>
    bool m_bRefreshListRequest = false;

    public UserOptionListData m_userOptionListData = new UserOptionListData();

    public Text tx1;
    public Text tx2;
    public Text tx3;
    public Text tx4;
    public Text tx5;
    public Text tx6;
    public Text tx7;
    public S3Object m_SelectInstallVersion;
    /// <summary>
    /// Static cache of a successful connectivity probe; it is only ever set to true, so after the
    /// first success CheckForInternetConnection skips the network probes for the rest of the
    /// process.
    /// </summary>
    private static bool checkConnection;
    const string strAutoLoginPath = @"/AutoLogin/";
    const string strAutoLoginFile = "autologin.json";

    /// <summary>
    /// One-shot latches so KeylokCheckOpenMain and CheckLocalServer open the main UI only once
    /// each, even though both run every frame.
    /// </summary>
    bool UsbInit;
    bool localServerInit;
    /// <summary>
    /// Resource data per option category, rebuilt by LoadData from client-data bundles; GetData and
    /// GetCheckoptionList look entries up here by option id.
    /// </summary>
    public Dictionary<OPTION_CATEGORY, List<MData>> m_dicResourceData = new Dictionary<OPTION_CATEGORY, List<MData>>();
    public string PlatformName = string.Empty;
    /// <summary>
    /// Bundle folder relative to Application.dataPath, set by co_DownCldata, passed to
    /// AssetBundleDownloader in BundleCheck and scanned by BundleFileCheck.
    /// </summary>
    public string NewBundlePath = string.Empty;
    List<Option> HideOption = new List<Option>();
    /// <summary>
    /// Parsed option CSV rows, each a column-name to value map; filled by OptionListDown or,
    /// offline, from the cached file, and replayed by OptionListConfirm, KeylokUsbDataRead and
    /// ReadLocalServerInfo.
    /// </summary>
    List<Dictionary<string, object>> m_OptionList = new List<Dictionary<string, object>>();

    /// <summary>
    /// Finds the option's category from its id, then sets OptionValue on the first option in that
    /// category with the same id; a missing category or id changes nothing. Because List.Find
    /// returns the first match, when an id was added more than once only the earliest copy is
    /// updated.
    /// </summary>
    public void SetOption(long ID, int State)
    {
        var tkey = Option.GetCategory(ID);
        UserOptionListDataList List = null;
        if (m_userOptionListData.DicCategortyOption.TryGetValue(tkey, out List))
        {
            var item = List.ListCategortyOption.Find(x => x.option_id == ID);
            if (item != null)
            {
                item.OptionValue = State;
            }
        }
    }

    public void SetIDPW(string strID, string strPW)
    {
        ID = strID;
        PW = strPW;
    }

    /// <summary>
    /// Release is where child processes are killed and the local server stopped, so quitting the
    /// app goes through the singleton release.
    /// </summary>
    private void OnApplicationQuit()
    {
        SingletonRelease();
    }

    /// <summary>
    /// Kills the simulator, the map viewer and every process started through ProcessStart that is
    /// still running, then disables the local server before the base release; HasExited is checked
    /// first so finished processes are skipped.
    /// </summary>
    public override void Release()
    {
        if (SimulatorProcess != null && !SimulatorProcess.HasExited)
        {
            SimulatorProcess.Kill();
        }
        if (MapViewerProcess != null && !MapViewerProcess.HasExited)
        {
            MapViewerProcess.Kill();
        }

        for (int i = 0; i < processList.Count; i++)
        {
            if (!processList[i].HasExited)
            {
                processList[i].Kill();
            }
        }
        if (m_localServer != null)
        {
            m_localServer.OnDisable();
        }

        base.Release();
    }

    public override void Initialize()
    {
        // Runs first so the singleton base is set up before the rest of startup uses it.
        base.Initialize();

        Debug.Log(string.Format("[LauncherManager] Initialize {0}", PlatformName));

        // The PlayerPrefs key defaults to 0, so the updater folder is deleted once, on the first
        // run that finds the key unset; the key is set to 1 before the delete, so later runs leave
        // the folder alone here.
        int check = PlayerPrefs.GetInt("UpdaterDelete", 0);
        Debug.Log(string.Format("[LauncherManager] Launcher Updater Delete Key {0}", check));
        if (check == 0)
        {
            PlayerPrefs.SetInt("UpdaterDelete", 1);

            DirectoryInfo dir = new DirectoryInfo(Application.dataPath + LauncherUpdaterFolderPath);

            if (dir.Exists)
            {
                dir.Delete(true);
                Debug.Log("[LauncherManager] Launcher Updater Delete");
            }
        }

        Application.targetFrameRate = 30;

        // Optional text resource naming the build's platform; after trimming, "default" is treated
        // like no name. When the resource is missing, SetDisplay is not called from here and
        // PlatformName stays empty.
        TextAsset txt = Resources.Load<TextAsset>("platform");

        if (txt != null)
        {
            PlatformName = txt.text;
            PlatformName = PlatformName.Trim();


            Debug.Log(string.Format("[LauncherManager] Platform Name {0} / {1}", PlatformName, PlatformName.Length));

            if (PlatformName.Equals("default"))
            {
                PlatformName = string.Empty;
            }
            SetDisplay();
        }
        Debug.Log(string.Format("[LauncherManager] Platform Name {0}", PlatformName));


        // ProjectPath ends in a slash, so later code appends "Simulator/" to it directly.
        ProjectPath = Application.dataPath + "/Project/";

        m_goDebugConsole.SetActive(false);

        DirectoryInfo CreateProjectFolder = new DirectoryInfo(ProjectPath);
        if (!CreateProjectFolder.Exists)
        {
            CreateProjectFolder.Create();
        }

        LinuxPermissionSet();

        SimulatorControlManager.instance.m_ePLATFORM_TYPE = PLATFORM.LAUNCHER;
    }

    /// <summary>
    /// An empty platform name gives a 1280x720 window with the expanded view; any named platform
    /// gets a 640x800 window with the reduced view.
    /// </summary>
    public void SetDisplay()
    {

        if (String.IsNullOrEmpty(PlatformName))
        {
            ScreenResolution(1280, 720);
            MainUIManager.instance.uI_VIEW = UI_VIEW.Expansion;
        }
        else
        {
            ScreenResolution(640, 800);
            MainUIManager.instance.uI_VIEW = UI_VIEW.Reduction;
        }
    }

    public void ScreenResolution(int Width, int Height)
    {
        Debug.Log(string.Format("[LauncherManager] ScreenResolution {0} / {1}", Width, Height));

        // Windowed, since the third argument is false.
        Screen.SetResolution(Width, Height, false);

        // These are the PlayerPrefs keys Unity's standalone player uses for the saved window size,
        // so the next launch opens at this size too; MainUIManager.ScreenResolution then receives
        // height before width.
        PlayerPrefs.SetInt("Screenmanager Resolution Height", Height);
        PlayerPrefs.SetInt("Screenmanager Resolution Width", Width);

        MainUIManager.instance.ScreenResolution(Height, Width);
    }

    /// <summary>
    /// Makes sure the Version folder exists before the version file is written into it, then hands
    /// the next frame to the DOWNLOAD_VERSION case.
    /// </summary>
    public void VersionCheck()
    {
        DirectoryInfo dir = new DirectoryInfo(Application.dataPath + VersionFolderPath);

        //만약 폴더가 존재하지 않으면 생성
        if (!dir.Exists)
        {
            dir.Create();
            LinuxPermissionSet();
        }

        lAUNCHER_STATE_TYPE = LAUNCHER_STATE_TYPE.DOWNLOAD_VERSION;
    }

    /// <summary>
    /// DOWNLOAD_VERSION
    /// </summary>
    /// <param name="data"></param>
    private void VersionCheckDown(Byte[] data)
    {
        File.WriteAllBytes(Application.dataPath + VersionTxtPath, data);

        lAUNCHER_STATE_TYPE = LAUNCHER_STATE_TYPE.DOWNLOAD_CLIENTDATA;
    }

    /// <summary>
    /// Callback for the launcher-updater download. Saves the archive beside the LauncherUpdater
    /// folder, creates the folder and unzips into it asynchronously; until the unzip finishes the
    /// state stays LAUNCHER_UPDATEPATCH, which has no case. Completion moves to
    /// DOWNLOAD_CLIENTDATA, so the flow returns to VERSION_CONFIRM, which now finds the folder and
    /// starts the updater executable.
    /// </summary>
    private void LauncherVersionCheckDown(Byte[] data)
    {
        LinuxPermissionSet();

        string strPath = Application.dataPath + LauncherUpdaterFolderPath;

        File.WriteAllBytes(strPath + ".zip", data);

        DirectoryInfo dir = new DirectoryInfo(strPath);

        //만약 폴더가 존재하지 않으면 생성
        if (!dir.Exists)
        {
            dir.Create();
        }

        LinuxPermissionSet();

        StartCoroutine
            (
            ZipHelper.UnZipFilesAsync
            (strPath + ".zip", strPath + "/",
            null, true, null,
            () =>
            {
                        lAUNCHER_STATE_TYPE = LAUNCHER_STATE_TYPE.DOWNLOAD_CLIENTDATA;
                    }
            )
            );
    }

    private void VersionConfirm()
    {
        string[] strReadData = File.ReadAllLines(Application.dataPath + VersionTxtPath);
        string[] strLauncherVerSplit = strReadData[0].Split(':');
        string[] strDatasplit = strReadData[1].Split(':');

        string strS3LauncherVer = strLauncherVerSplit[1];

        string strlauncherVer = Application.version;

        Debug.Log("Current Launcherversion : " + strlauncherVer);
        Debug.Log("S3 LauncherVersion : " + strS3LauncherVer);

        // Creating the flag files with the text False (bool.ToString) means the ReadAllLines calls
        // below, and GetRunnerPatchState, always find a first line to parse.
        if (!File.Exists(Application.dataPath + NotAutoPatchTxtPath))
        {
            StreamWriter wp = File.CreateText(Application.dataPath + NotAutoPatchTxtPath);
            wp.Write(false);

            wp.Close();
        }

        if (!File.Exists(Application.dataPath + NotRunnerPatchTxtPath))
        {
            StreamWriter wp = File.CreateText(Application.dataPath + NotRunnerPatchTxtPath);
            wp.Write(false);

            wp.Close();
        }


        string[] strNotAutoPatch = File.ReadAllLines(Application.dataPath + NotAutoPatchTxtPath);
        bool bNotAutoPatch = false;
        // TryParse leaves bNotAutoPatch false for unparseable text, so only a first line reading
        // True, in any letter case, disables the self-update.
        bool.TryParse(strNotAutoPatch[0], out bNotAutoPatch);
        if (!bNotAutoPatch && (!strlauncherVer.Equals(strS3LauncherVer)))
        {
            MainUIManager.instance.UIOpen(UI_TYPE.NEWLAUNCHERDOWN);

            DirectoryInfo dir = new DirectoryInfo(Application.dataPath + LauncherUpdaterFolderPath);

            // No updater folder yet: the next frame downloads it through the
            // LAUNCHER_UPDATEDOWNLOAD case.
            if (!dir.Exists)
            {
                lAUNCHER_STATE_TYPE = LAUNCHER_STATE_TYPE.LAUNCHER_UPDATEDOWNLOAD;
            }
            else
            {
                lAUNCHER_STATE_TYPE = LAUNCHER_STATE_TYPE.LAUNCHER_UPDATEPATCH;

                // Updater already unpacked: the first file whose name contains ".exe" is run and
                // StartProject quits the launcher half a second later; a folder without such a
                // file is deleted instead.
                FileInfo[] files_target = dir.GetFiles();
                string FileName = string.Empty;
                for (int i = 0; i < files_target.Length; i++)
                {
                    if (files_target[i].Name.Contains(".exe"))
                    {
                        FileName = files_target[i].FullName;
                        break;
                    }
                }

                if (string.IsNullOrEmpty(FileName))
                {
                    Directory.Delete(Application.dataPath + LauncherUpdaterFolderPath, true);
                }
                else
                {
                    System.Diagnostics.Process.Start(FileName);

                    StartCoroutine(StartProject());
                }

            }
        }
        else
        {

            // Versions match or self-update is disabled, so startup continues with the option list
            // download.
            lAUNCHER_STATE_TYPE = LAUNCHER_STATE_TYPE.DOWNLOAD_OPTIONLIST;
        }
    }

    /// <summary>
    /// Returns true when the runner flag file's first line reads True, meaning runner patching is
    /// turned off. The file must already exist, which VersionConfirm ensures on the online start
    /// path.
    /// </summary>
    public bool GetRunnerPatchState()
    {
        string[] strNotAutoPatch = File.ReadAllLines(Application.dataPath + NotRunnerPatchTxtPath);
        bool bNotAutoPatch = false;
        bool.TryParse(strNotAutoPatch[0], out bNotAutoPatch);
        return bNotAutoPatch;
    }

    /// <summary>
    /// Ensures the Bundle folder exists, then, when online, asks S3Loader to list remote objects,
    /// and its callback moves to VERSION_CONFIRM. Offline it jumps to BUNDLE_COMPLETE, which works
    /// from bundles already on disk.
    /// </summary>
    private void ClientDataDownload()
    {
        DirectoryInfo dir = new DirectoryInfo(Application.dataPath + @"/Bundle/");
        //만약 폴더가 존재하지 않으면 생성
        if (!dir.Exists)
        {
            dir.Create();
        }

        LinuxPermissionSet();
        if (CheckForInternetConnection())
        {
            lAUNCHER_STATE_TYPE = LAUNCHER_STATE_TYPE.DOWNLOAD_CLIENTDATAING;
            S3Loader.instance.GetObjects(() =>
            {
                lAUNCHER_STATE_TYPE = LAUNCHER_STATE_TYPE.VERSION_CONFIRM;
            });
        }
        else
        {
            lAUNCHER_STATE_TYPE = LAUNCHER_STATE_TYPE.BUNDLE_COMPLETE;
        }
    }
    /// <summary>
    /// Re-lists the S3 objects on demand. A second call while a listing is in progress only shows a
    /// notice; once the listing completes the flag clears and the version preset request goes out
    /// with the user's index.
    /// </summary>
    public void RefreshList()
    {
        if (m_bRefreshListRequest)
        {
            MainUIManager.instance.NoticeAlarm("Is being on Updated. Try later.");
            return;
        }
        m_bRefreshListRequest = true;

        S3Loader.instance.GetObjects(() =>
        {
            m_bRefreshListRequest = false;
            NetworkManager.Instance.VersionPresetTest(NetworkManager.Instance.userInfo.userIDX.ToString());
        });
    }

    /// <summary>
    /// Save callback used by the name-and-path Post overload: writes to Application.dataPath +
    /// strPath + strName. Write failures are caught and logged, so callers carry on without the
    /// file.
    /// </summary>
    public void DownLoadPathFileSave(Byte[] data, string strName, string strPath)
    {
        try
        {
            File.WriteAllBytes(Application.dataPath + strPath + strName, data);
        }
        catch
        {
            Debug.Log("DownLoadPathFileSave : " + Application.dataPath + strPath + strName + " Write Error");
        }
    }

    /// <summary>
    /// Creates MgeoViewer/MgeoData/&lt;version&gt; level by level, then downloads map data for
    /// enabled maps. Each S3 file name is cut at its first '.' and the part before it is matched to
    /// an option_name, so a key ending in "/CityA.zip" matches the map option named "CityA". Every
    /// match starts its own Post coroutine, so downloads run side by side, and each actionEnd
    /// callback unzips its file into the version folder.
    /// </summary>
    public void co_MgeoDatadown(string strVersion)
    {
        if (!Directory.Exists(Application.dataPath + @"/MgeoViewer/"))
        {
            Directory.CreateDirectory(Application.dataPath + @"/MgeoViewer/");
        }

        if (!Directory.Exists(Application.dataPath + @"/MgeoViewer/MgeoData"))
        {
            Directory.CreateDirectory(Application.dataPath + @"/MgeoViewer/MgeoData");
        }

        if (!Directory.Exists(Application.dataPath + @"/MgeoViewer/MgeoData/" + strVersion))
        {
            Directory.CreateDirectory(Application.dataPath + @"/MgeoViewer/MgeoData/" + strVersion);
        }

        UserOptionListDataList List = null;
        List<Option> mapList = new List<Option>(); // 맵 선택 옵션에 보여질 리스트
        if (m_userOptionListData.DicCategortyOption.TryGetValue(OPTION_CATEGORY.Map, out List))
        {
            // Besides dropping hidden value 3, the filter keeps only options switched on
            // (OptionValue above 0) whose State is not 2; BundleDownload and CheckOptionID apply
            // the same test, while BundleFileCheck leaves out the State check.
            mapList = List.ListCategortyOption.FindAll(x => x.default_value != 3 && x.OptionValue > 0 && x.State != 2); // 옵션에선 안보이는 상태(default_value=3) 값 제외하고 리스트 추가
        }


        List<string> strPathList = new List<string>();
        foreach (S3Object pair in S3Loader.instance.m_ListMgeoDataList)
        {
            var strNames = pair.Key.Split('/');
            string strName = strNames[strNames.Length - 1];
            var strNameSplits = strName.Split('.');
            string strOptionName = strNameSplits[0];

            if (mapList.Find(x => x.option_name.Equals(strOptionName)) != null)
            {
                strPathList.Add(Application.dataPath + @"/MgeoViewer/MgeoData/" + strVersion + @"/" + strName);
                StartCoroutine(Post(DownLoadProjectURL + pair.Key, strName, @"/MgeoViewer/MgeoData/" + strVersion + @"/", DownLoadPathFileSave, null, (strEnd) =>
                    StartCoroutine(ZipHelper.UnZipFilesAsync(Application.dataPath + @"/MgeoViewer/MgeoData/" + strVersion + @"/" + strName, Application.dataPath + @"/MgeoViewer/MgeoData/" + strVersion + @"/", null, true, null, null))));
            }
        }
    }
    /// <summary>
    /// Downloads every listed client-data file not yet present under strPath; only presence is
    /// checked, not version or size. Then LoadData parses the bundles and the state moves to
    /// BUNDLE_CHECK. The loop variable named File hides System.IO.File inside the loop body.
    /// </summary>
    public IEnumerator co_DownCldata(List<S3Object> _ListBundleList, string strPath = @"/Bundle/")
    {
        NewBundlePath = strPath;
        foreach (var File in _ListBundleList)
        {
            string[] strPathFolders = File.Key.Split('/');
            string strName = strPathFolders[strPathFolders.Length - 1];

            string[] strNames = strName.Split('.');
            string strExtension = strNames[strNames.Length - 1];

            FileInfo mchFile = new FileInfo(Application.dataPath + strPath + strName);
            if (!mchFile.Exists)
            {
                // Yielding on the inner coroutine makes the downloads run one after another, so
                // LoadData runs only after all of them have finished or failed, since Post logs
                // errors and carries on.
                yield return StartCoroutine(Post(DownLoadProjectURL + File.Key, strName, strPath, DownLoadPathFileSave));
            }
        }

        LoadData(strPath);
        lAUNCHER_STATE_TYPE = LAUNCHER_STATE_TYPE.BUNDLE_CHECK;
    }

    /// <summary>
    /// Ensures the ScenarioRunner folder exists, then hands the file list, runner base URL and
    /// folder to the download popup; its completion callback refreshes the simulator view and
    /// closes the popup.
    /// </summary>
    public void DownScenarioRunner(List<S3Object> _ListBundleList)
    {
        string strPath = Application.dataPath + @"/ScenarioRunner/";
        if (!Directory.Exists(strPath))
        {
            Directory.CreateDirectory(strPath);
        }

        MainUIManager.instance.UIOpen(UI_TYPE.ASSETBUNDLEDOWN, new UIAssetBundleDownload.S3FileDownloadParam(
            () =>
            {
                MainUIManager.instance.UiRefresh(UI_TYPE.SIMULATOR);
                MainUIManager.instance.UIClose(UI_TYPE.ASSETBUNDLEDOWN);

                LinuxPermissionSet();
            }, _ListBundleList, DownLoadRunnerURL, strPath, true)); // 에셋번들 다운로드 모달 팝업을 연다.
    }


    /// <summary>
    /// Points the asset bundle manager at Application.dataPath plus strPath, then rebuilds
    /// m_dicResourceData from the named client-data bundles, one entry per category. Clear comes
    /// first because Dictionary.Add throws on a key already present, and this runs again each time
    /// co_DownCldata finishes.
    /// </summary>
    public void LoadData(string strPath)
    {
        AssetBundles.AssetBundleManager.SetSourceAssetBundleURL(Application.dataPath, strPath);
        m_dicResourceData.Clear();
        string ClientDataEgovehicle = "EgoVehicleData";
        string ClientDataFunction = "FunctionData";
        string ClientDataMap = "MapData";
        string ClientDataNetwork = "NetworkData";
        string ClientDataObstacle = "ObstacleData";
        string ClientDataPedestrian = "PedstrianData";
        string ClientDataSurroundvehicle = "SurroundVehicleData";
        string ClientDataSensor = "SensorData";
        string ClientDataScenario = "ScenarioEtcData";
        string ClientDataMovingObject = "MovingObjectData";

        m_dicResourceData.Add(OPTION_CATEGORY.Map, MData.LoadData(AssetBundleDownloader.instance.GetLoadClientData(ClientDataMap), OPTION_CATEGORY.Map));
        m_dicResourceData.Add(OPTION_CATEGORY.EgoVehicle, MData.LoadData(AssetBundleDownloader.instance.GetLoadClientData(ClientDataEgovehicle), OPTION_CATEGORY.EgoVehicle));
        m_dicResourceData.Add(OPTION_CATEGORY.SurroundVehicle, MData.LoadData(AssetBundleDownloader.instance.GetLoadClientData(ClientDataSurroundvehicle), OPTION_CATEGORY.SurroundVehicle));
        m_dicResourceData.Add(OPTION_CATEGORY.Pedestrian, MData.LoadData(AssetBundleDownloader.instance.GetLoadClientData(ClientDataPedestrian), OPTION_CATEGORY.Pedestrian));
        m_dicResourceData.Add(OPTION_CATEGORY.Obstacle, MData.LoadData(AssetBundleDownloader.instance.GetLoadClientData(ClientDataObstacle), OPTION_CATEGORY.Obstacle));
        m_dicResourceData.Add(OPTION_CATEGORY.Network, MData.LoadData(AssetBundleDownloader.instance.GetLoadClientData(ClientDataNetwork), OPTION_CATEGORY.Network));
        m_dicResourceData.Add(OPTION_CATEGORY.Function, MData.LoadData(AssetBundleDownloader.instance.GetLoadClientData(ClientDataFunction), OPTION_CATEGORY.Function));
        m_dicResourceData.Add(OPTION_CATEGORY.Sensor, MData.LoadData(AssetBundleDownloader.instance.GetLoadClientData(ClientDataSensor), OPTION_CATEGORY.Sensor));
        //⭐외부 리조스 데이터 파싱⭐
        //ScenarioEtcData 파일은 외부 리소스가 추가될때 해당 시나리오 파일 리스트를 모두 불러와 Map으로 추가 관리함
        m_dicResourceData.Add(OPTION_CATEGORY.ScenarioEtc, MData.LoadData(AssetBundleDownloader.instance.GetLoadClientData(ClientDataScenario), OPTION_CATEGORY.ScenarioEtc));
        m_dicResourceData.Add(OPTION_CATEGORY.MovingObject, MData.LoadData(AssetBundleDownloader.instance.GetLoadClientData(ClientDataMovingObject), OPTION_CATEGORY.MovingObject));
    }

    /// <summary>
    /// Initializes the downloader, then, online, sends every listed bundle key and NewBundlePath to
    /// BundleVersionCheck: true means bundles need downloading (BUNDLE_DOWNLOAD), false means all
    /// are current (BUNDLE_COMPLETE), and BUNDLE_CHECKING holds the machine until that callback.
    /// Offline, the bundle manager starts from what is on disk.
    /// </summary>
    private void BundleCheck()
    {
        AssetBundleDownloader.instance.Initialize();

        if (CheckForInternetConnection())
        {
            lAUNCHER_STATE_TYPE = LAUNCHER_STATE_TYPE.BUNDLE_CHECKING;
            Debug.LogFormat("lAUNCHER_STATE_TYPE : {0}", lAUNCHER_STATE_TYPE);

            List<string> ResourceList = new List<string>();
            foreach (S3Object pair in S3Loader.instance.m_ListBundleList)
            {
                ResourceList.Add(pair.Key);
            }

            AssetBundleDownloader.instance.m_NewBundlePath = NewBundlePath;
            AssetBundleDownloader.instance.BundleVersionCheck(ResourceList, (value) =>
            {
                if (value)
                {
                    lAUNCHER_STATE_TYPE = LAUNCHER_STATE_TYPE.BUNDLE_DOWNLOAD;
                }
                else
                {
                    lAUNCHER_STATE_TYPE = LAUNCHER_STATE_TYPE.BUNDLE_COMPLETE;
                }
                Debug.LogFormat("lAUNCHER_STATE_TYPE : {0}", lAUNCHER_STATE_TYPE);
            });
        }
        else
        {
            AssetBundles.AssetBundleManager.Initialize();

            lAUNCHER_STATE_TYPE = LAUNCHER_STATE_TYPE.BUNDLE_COMPLETE;
        }
    }

    private bool OptionOpenCheck(Option option)
    {
        return option.default_value == 3 || (option.default_value == 2 && option.OptionValue < 1);
    }
    /// <summary>
    /// True when Id belongs to a Function option that is shown, switched on and not in State 2; any
    /// other category, or a missing Function category, gives false.
    /// </summary>
    public bool CheckOptionID(int Id)
    {
        UserOptionListDataList List = null;
        List<Option> FunctionList = new List<Option>();
        if (m_userOptionListData.DicCategortyOption.TryGetValue(OPTION_CATEGORY.Function, out List))
        {
            FunctionList = List.ListCategortyOption.FindAll(x => x.default_value != 3 && x.OptionValue > 0 && x.State != 2); // 옵션에선 안보이는 상태(default_value=3) 값 제외하고 리스트 추가
        }

        return FunctionList.Find(X => X.option_id == Id) != null;
    }

    /// <summary>
    /// Builds the download list for bundles that the user's enabled options allow, then checks disk
    /// space and opens the download popup. Each per-category list uses the shown, switched-on,
    /// State-not-2 filter, so disabled content is not fetched.
    /// </summary>
    private void BundleDownload()
    {
        UserOptionListDataList List = null;
        List<Option> mapList = new List<Option>(); // 맵 선택 옵션에 보여질 리스트
        List<Option> EgoVehicleList = new List<Option>(); // 에고 차량 선택 옵션에 보여질 리스트
        List<Option> SurroundVehicleList = new List<Option>();
        List<Option> ObstacleList = new List<Option>();
        List<Option> PedestrianList = new List<Option>();
        List<Option> MovingObjectList = new List<Option>();

        List<Option> FunctionList = new List<Option>();


        if (m_userOptionListData.DicCategortyOption.TryGetValue(OPTION_CATEGORY.Map, out List))
        {
            mapList = List.ListCategortyOption.FindAll(x => x.default_value != 3 && x.OptionValue > 0 && x.State != 2); // 옵션에선 안보이는 상태(default_value=3) 값 제외하고 리스트 추가
        }

        if (m_userOptionListData.DicCategortyOption.TryGetValue(OPTION_CATEGORY.EgoVehicle, out List))
        {
            EgoVehicleList = List.ListCategortyOption.FindAll(x => x.default_value != 3 && x.OptionValue > 0 && x.State != 2); // 옵션에선 안보이는 상태(default_value=3) 값 제외하고 리스트 추가
        }


        if (m_userOptionListData.DicCategortyOption.TryGetValue(OPTION_CATEGORY.SurroundVehicle, out List))
        {
            SurroundVehicleList = List.ListCategortyOption.FindAll(x => x.default_value != 3 && x.OptionValue > 0 && x.State != 2); // 옵션에선 안보이는 상태(default_value=3) 값 제외하고 리스트 추가
        }

        if (m_userOptionListData.DicCategortyOption.TryGetValue(OPTION_CATEGORY.Obstacle, out List))
        {
            ObstacleList = List.ListCategortyOption.FindAll(x => x.default_value != 3 && x.OptionValue > 0 && x.State != 2); // 옵션에선 안보이는 상태(default_value=3) 값 제외하고 리스트 추가
        }
        if (m_userOptionListData.DicCategortyOption.TryGetValue(OPTION_CATEGORY.MovingObject, out List))
        {
            MovingObjectList = List.ListCategortyOption.FindAll(x => x.default_value != 3 && x.OptionValue > 0 && x.State != 2); // 옵션에선 안보이는 상태(default_value=3) 값 제외하고 리스트 추가
        }

        if (m_userOptionListData.DicCategortyOption.TryGetValue(OPTION_CATEGORY.Pedestrian, out List))
        {
            PedestrianList = List.ListCategortyOption.FindAll(x => x.default_value != 3 && x.OptionValue > 0 && x.State != 2); // 옵션에선 안보이는 상태(default_value=3) 값 제외하고 리스트 추가
        }

        if (m_userOptionListData.DicCategortyOption.TryGetValue(OPTION_CATEGORY.Function, out List))
        {
            FunctionList = List.ListCategortyOption.FindAll(x => x.default_value != 3 && x.OptionValue > 0 && x.State != 2); // 옵션에선 안보이는 상태(default_value=3) 값 제외하고 리스트 추가
        }

        // Set back to BUNDLE_CHECKING so later frames do not call this method again while the list
        // is built and the popup runs.
        lAUNCHER_STATE_TYPE = LAUNCHER_STATE_TYPE.BUNDLE_CHECKING;
        Debug.LogFormat("lAUNCHER_STATE_TYPE : {0}", lAUNCHER_STATE_TYPE);

        //내려 받아야 할 번들의 리스트
        List<S3BundleDownOption> DownList = new List<S3BundleDownOption>();

        foreach (var item in S3Loader.instance.m_ListBundleList)
        {
            string[] strSpliteds = item.Key.Split('/');
            string strSplited = strSpliteds[strSpliteds.Length - 1];

            // A bundle is considered only when AssetBundleDownloader already flagged its file name
            // as needing download, by having a request key containing it, and its key is not a
            // client-data bundle, which co_DownCldata handles.
            if (AssetBundleDownloader.instance.m_reqDownloadList.FindIndex(x => x.Key.Contains(strSplited)) >= 0
                && !item.Key.Contains("cldata"))
            {
                var strNames = item.Key.Split('/');
                var strName = strNames[strNames.Length - 1];
                // Bundle name is the file name before its first '.', so a key ending in
                // "citya.scene" gives "citya"; GetCheckoptionList compares it with lower-cased
                // resource names.
                strName = strName.Split('.')[0];
                // A map bundle brings along every bundle whose key contains "<name>mapprefab",
                // tagged with the same map option, so a map and its prefabs download together.
                if (item.Key.Contains("scene")) // 맵 인 경우
                {
                    Option Findmap = GetCheckoptionList<MMapData>(mapList, strName); // 맵 옵션 리스트 중 모델 이름 값이 같은 맵 옵션이 있는가
                    if (Findmap != null)
                    {
                        DownList.Add(new S3BundleDownOption(item, Findmap));

                        string strMapprefab = strName + "mapprefab";
                        List<S3Object> bundles = S3Loader.instance.m_ListBundleList.FindAll(x => x.Key.Contains(strMapprefab));
                        foreach (var Subitems in bundles)
                        {
                            DownList.Add(new S3BundleDownOption(Subitems, Findmap));
                        }
                    }
                }
                else
                {
                    // A vehicle bundle is tried as an ego vehicle first and then as a surround
                    // vehicle; it is skipped when neither enabled list holds it.
                    if (item.Key.Contains(".vehicle"))//차량인 경우
                    {
                        Option FindEgoVehicle = GetCheckoptionList<MEgoVehicleData>(EgoVehicleList, strName);
                        if (FindEgoVehicle != null)
                        {
                            DownList.Add(new S3BundleDownOption(item, FindEgoVehicle));
                        }
                        else
                        {
                            Option FindSurroundVehicle = GetCheckoptionList<MSurroundVehicleData>(SurroundVehicleList, strName);
                            if (FindSurroundVehicle != null)
                            {
                                DownList.Add(new S3BundleDownOption(item, FindSurroundVehicle));
                            }
                            else
                            {
                                if (FindSurroundVehicle == null && FindEgoVehicle == null)
                                {
                                    continue;
                                }
                            }
                        }
                    }
                    else if (item.Key.Contains(".obstacle"))// 오브젝트인 경우
                    {
                        Option Findobstacle = GetCheckoptionList<MObstacleData>(ObstacleList, strName);
                        if (Findobstacle != null)
                        {
                            DownList.Add(new S3BundleDownOption(item, Findobstacle));
                        }
                        else
                        {
                            continue;
                        }
                    }
                    else if (item.Key.Contains(".movingobject"))// 오브젝트인 경우
                    {
                        Option FindMovingObject = GetCheckoptionList<MMovingObjectData>(MovingObjectList, strName);
                        if (FindMovingObject != null)
                        {
                            DownList.Add(new S3BundleDownOption(item, FindMovingObject));
                        }
                        else
                        {
                            continue;
                        }
                    }
                    else if (item.Key.Contains(".pedestrian"))// 보행자인 경우
                    {
                        Option FindPedestrian = GetCheckoptionList<MPedestrianData>(PedestrianList, strName);
                        if (FindPedestrian != null)
                        {
                            DownList.Add(new S3BundleDownOption(item, FindPedestrian));
                        }
                        else
                        {
                            continue;
                        }
                    }
                    else if (item.Key.Contains(".function"))
                    {
                        Option Findfunction = GetCheckoptionList<MFunctionData>(FunctionList, strName);
                        if (Findfunction != null)
                        {
                            DownList.Add(new S3BundleDownOption(item, Findfunction));
                        }
                        else
                        {
                            continue;
                        }

                    }
                    // 차량이 아닌 프리팹은 등록시간이 많이걸리므로 서버에서 옵션 리스트에 따라 프리팹 리스트를 구성하여 가져오기로 함
                    else
                    {
                        // Bundles of any other type are downloaded without an option check;
                        // mapprefab bundles are skipped here because they only come in with their
                        // map above.
                        if (strName.Contains("mapprefab"))
                        {
                            continue;
                        }
                        DownList.Add(new S3BundleDownOption(item));
                    }
                }
            }
        }

        // Sizes are summed in bytes and divided by 1,000,000 with integer division, so 1,500,000 +
        // 2,700,000 = 4,200,000 bytes gives 4; that is compared directly with
        // CommonFunc.GetDriveFreeSize. When larger, the shortfall is shown, LauncherQuit ends the
        // app, and the state stays at BUNDLE_CHECKING.
        long FreeSize = CommonFunc.GetDriveFreeSize();
        long BundleTotalSize = 0;
        foreach (var item in DownList)
        {
            BundleTotalSize += item.m_Bundle.Size;
        }
        BundleTotalSize = BundleTotalSize / 1000000;

        if (FreeSize < BundleTotalSize)
        {
            MainUIManager.instance.NoticeAlarm(string.Format("There is not enough space to store the data {0}Mb. \n It ends after 5 seconds.", BundleTotalSize - FreeSize));
            StartCoroutine(LauncherQuit(BundleTotalSize, FreeSize));
            return;
        }

        lAUNCHER_STATE_TYPE = LAUNCHER_STATE_TYPE.BUNDLE_DOWNLOADING;
        Debug.LogFormat("lAUNCHER_STATE_TYPE : {0}", lAUNCHER_STATE_TYPE);

        SimulatorControlManager.instance.SetStatus(LAUNCHER_STATUS2.ASSET_DOWN_ING.ToString());
        // The popup owns the download; its completion callback initializes the bundle manager, has
        // the downloader save version data, closes the popup and moves to BUNDLE_COMPLETE.
        MainUIManager.instance.UIOpen(UI_TYPE.ASSETBUNDLEDOWN, new UIAssetBundleDownload.BundleDownloadParam(() =>
        {
            AssetBundles.AssetBundleManager.Initialize();
            AssetBundleDownloader.instance.CompleteDownSaveVersionData();

            MainUIManager.instance.UIClose(UI_TYPE.ASSETBUNDLEDOWN);

            lAUNCHER_STATE_TYPE = LAUNCHER_STATE_TYPE.BUNDLE_COMPLETE;

            Debug.LogFormat("lAUNCHER_STATE_TYPE : {0}", lAUNCHER_STATE_TYPE);
        }, DownList)); // 에셋번들 다운로드 모달 팝업을 연다.
    }

    /// <summary>
    /// Runs in BUNDLE_COMPLETE. While the bundle manifest is not loaded it returns without changing
    /// state, so it is retried every frame until the manifest appears; then it builds the option
    /// lists, walks the files in the bundle folder and moves to LAUNCHER_START, the state
    /// co_WaitLogin and co_WaitSelect wait for.
    /// </summary>
    private void BundleFileCheck()
    {
        if (AssetBundleManager.AssetBundleManifestObject == null)
        {
            return;
        }

        string[] AssetList = AssetBundleManager.AssetBundleManifestObject.GetAllAssetBundles();

        List<string> AssetListManifest = new List<string>();
        foreach (string item in AssetList)
        {
            AssetListManifest.Add(item);
            AssetListManifest.Add(item + ".manifest");
        }

        UserOptionListDataList List = null;
        List<Option> mapList = new List<Option>(); // 맵 선택 옵션에 보여질 리스트
        List<Option> EgoVehicleList = new List<Option>(); // 에고 차량 선택 옵션에 보여질 리스트
        List<Option> SurroundVehicleList = new List<Option>();
        List<Option> ObstacleList = new List<Option>();
        List<Option> MovingObjectList = new List<Option>();

        List<Option> FunctionList = new List<Option>();


        if (m_userOptionListData.DicCategortyOption.TryGetValue(OPTION_CATEGORY.Map, out List))
        {
            // Unlike BundleDownload, these filters ignore State, so options in State 2 still count
            // here.
            mapList = List.ListCategortyOption.FindAll(x => x.default_value != 3 && x.OptionValue > 0); // 옵션에선 안보이는 상태(default_value=3) 값 제외하고 리스트 추가
        }

        if (m_userOptionListData.DicCategortyOption.TryGetValue(OPTION_CATEGORY.EgoVehicle, out List))
        {
            EgoVehicleList = List.ListCategortyOption.FindAll(x => x.default_value != 3 && x.OptionValue > 0); // 옵션에선 안보이는 상태(default_value=3) 값 제외하고 리스트 추가
        }


        if (m_userOptionListData.DicCategortyOption.TryGetValue(OPTION_CATEGORY.SurroundVehicle, out List))
        {
            SurroundVehicleList = List.ListCategortyOption.FindAll(x => x.default_value != 3 && x.OptionValue > 0); // 옵션에선 안보이는 상태(default_value=3) 값 제외하고 리스트 추가
        }

        if (m_userOptionListData.DicCategortyOption.TryGetValue(OPTION_CATEGORY.Obstacle, out List))
        {
            ObstacleList = List.ListCategortyOption.FindAll(x => x.default_value != 3 && x.OptionValue > 0); // 옵션에선 안보이는 상태(default_value=3) 값 제외하고 리스트 추가
        }

        if (m_userOptionListData.DicCategortyOption.TryGetValue(OPTION_CATEGORY.MovingObject, out List))
        {
            MovingObjectList = List.ListCategortyOption.FindAll(x => x.default_value != 3 && x.OptionValue > 0); // 옵션에선 안보이는 상태(default_value=3) 값 제외하고 리스트 추가
        }

        if (m_userOptionListData.DicCategortyOption.TryGetValue(OPTION_CATEGORY.Function, out List))
        {
            FunctionList = List.ListCategortyOption.FindAll(x => x.default_value != 3 && x.OptionValue > 0); // 옵션에선 안보이는 상태(default_value=3) 값 제외하고 리스트 추가
        }

        List<FileInfo> removeBundles = new List<FileInfo>();
        DirectoryInfo DirBundle = new DirectoryInfo(Application.dataPath + NewBundlePath);

        foreach (FileInfo File in DirBundle.GetFiles())
        {
            string strBundleName = File.Name;
            // Files whose names contain "win", "lin" or "assetversion" are passed over in this
            // scan.
            if (strBundleName.Contains("win") || strBundleName.Contains("lin") || strBundleName.Contains("assetversion"))
            {
                continue;
            }

            string BundleName = strBundleName.Split('.')[0];

            // A mapprefab file belongs to an enabled map when its name without "mapprefab" matches
            // one, so "cityamapprefab" is checked as "citya".
            if (BundleName.Contains("mapprefab"))
            {
                string strMapName = BundleName.Replace("mapprefab", "");
                Option Findmap = GetCheckoptionList<MMapData>(mapList, strMapName); // 맵 옵션 리스트 중 모델 이름 값이 같은 맵 옵션이 있는가
                if (Findmap != null)
                {
                    continue;
                }
            }

            Option FindMapInfo = GetCheckoptionList<MMapData>(mapList, BundleName); // 맵 옵션 리스트 중 모델 이름 값이 같은 맵 옵션이 있는가
            if (FindMapInfo == null)
            {
                Option FindEgoVehicle = GetCheckoptionList<MEgoVehicleData>(EgoVehicleList, BundleName);
                if (FindEgoVehicle == null)
                {
                    Option FindSurroundVehicle = GetCheckoptionList<MSurroundVehicleData>(SurroundVehicleList, BundleName);
                    if (FindSurroundVehicle == null)
                    {
                        Option Findobstacle = GetCheckoptionList<MObstacleData>(ObstacleList, BundleName);
                        if (Findobstacle == null)
                        {
                            Option FindMovingObject = GetCheckoptionList<MMovingObjectData>(MovingObjectList, BundleName);
                            if (FindMovingObject == null)
                            {
                                Option Findfunction = GetCheckoptionList<MFunctionData>(FunctionList, BundleName);
                                if (Findfunction == null)
                                {
                                    if (FindMapInfo != null || FindEgoVehicle != null || FindSurroundVehicle != null || Findobstacle != null || FindMovingObject != null || Findfunction != null)
                                    {
                                        removeBundles.Add(File);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        foreach (var file in removeBundles)
        {
            file.Delete();
        }


        lAUNCHER_STATE_TYPE = LAUNCHER_STATE_TYPE.LAUNCHER_START;
    }

    /// <summary>
    /// Returns the first option whose MData, cast to T, has a lower-cased resource equal to
    /// strName, or null; strName is compared as given, so it must already be lower case to match.
    /// Options without resource data are skipped. An option whose data is another MData type makes
    /// the cast throw; the catch logs and returns null, which also ends the search before later
    /// options.
    /// </summary>
    private Option GetCheckoptionList<T>(List<Option> options, string strName) where T : MData
    {
        Option tOption = null;

        try
        {
            foreach (var item in options)
            {
                MData mData = GetData(item);
                if (mData != null)
                {
                    if (((T)mData).resource.ToLower().Equals(strName))
                    {
                        tOption = item;
                        break;
                    }
                }
            }
        }
        catch
        {
            MLog.Log(LOG_LEVEL.LEVEL4, "Not Find type {0} / {1}", typeof(T), strName);
        }

        return tOption;
    }

    /// <summary>
    /// Counts five seconds down with Time.deltaTime, updating the notice each frame; the cast
    /// truncates, so the shown number runs from 4 to 0, and once the remaining time drops below
    /// zero the app quits.
    /// </summary>
    IEnumerator LauncherQuit(long BundleTotalSize, long FreeSize)
    {
        float LauncherQuitTime = 5f;

        while (LauncherQuitTime >= 0)
        {
            LauncherQuitTime -= Time.deltaTime;

            MainUIManager.instance.NoticeAlarm(string.Format("There is not enough space to store the data {0}Mb. \n It ends after {1} seconds.", BundleTotalSize - FreeSize, (int)LauncherQuitTime));

            yield return null;
        }
        Application.Quit();
    }

    /// <summary>
    /// Looks only in the category derived from the option id, returning the first MData with that
    /// ID, or null when the category or ID is absent.
    /// </summary>
    public MData GetData(Option _info)
    {
        MData data = null;

        OPTION_CATEGORY tekey = Option.GetCategory(_info.option_id);
        List<MData> ListData = null;
        if (m_dicResourceData.TryGetValue(tekey, out ListData))
        {
            data = ListData.Find(x => x.ID == _info.option_id);
        }

        return data;
    }
    /// <summary>
    /// Searches every category in the dictionary's order and returns the first MData whose ID
    /// matches, or null.
    /// </summary>
    public MData GetData(long ID)
    {
        MData data = null;


        foreach (var item in m_dicResourceData)
        {
            data = item.Value.Find(x => x.ID == ID);
            if (data != null)
            {
                break;
            }

        }

        return data;
    }
    /// <summary>
    /// Turns option CSV rows into Option objects grouped by category. A null list with no USB key
    /// sends the machine back to client-data download and drops the saved option version.
    /// Otherwise, when no rows came from the network this run, the cached CSV file is read, so it
    /// must exist. Options are appended to any already present, auto-login is attempted, and the
    /// state moves to LAUNCHER_START.
    /// </summary>
    private void OptionListConfirm()
    {
        System.DateTime dt = System.DateTime.Now;

        if (m_OptionList == null && !m_keylokDriverWrapper.GetKeyCheckResult())
        {
            lAUNCHER_STATE_TYPE = LAUNCHER_STATE_TYPE.DOWNLOAD_CLIENTDATA;
            PlayerPrefs.DeleteKey("Option_Version");
            MLog.Log(LOG_LEVEL.LEVEL0, "Not Find Opdion DataPath");
            return;
        }
        else
        {
            if (m_OptionList == null || m_OptionList.Count == 0)
            {
                MLog.Log(LOG_LEVEL.LEVEL3, "Option List Setting");

                string strCdata = ZipHelper.ByteToString(File.ReadAllBytes(Application.dataPath + OptionCsvPath));
                m_OptionList = CSVReader.ReadCSV(strCdata);
            }
            foreach (Dictionary<string, object> reader in m_OptionList)
            {
                var newOption = new Option();
                // Each row needs option_id, option_name, option_category and default_value
                // columns, the parsed ones holding integer text; a missing key or a non-number
                // throws out of this method.
                newOption.option_id = int.Parse(reader["option_id"].ToString());
                newOption.option_name = reader["option_name"].ToString();
                newOption.option_category = int.Parse(reader["option_category"].ToString());
                newOption.default_value = int.Parse(reader["default_value"].ToString());

                OPTION_CATEGORY tekey = Option.GetCategory(newOption.option_id);
                if (m_userOptionListData.DicCategortyOption.ContainsKey(tekey) == false)
                {
                    m_userOptionListData.DicCategortyOption.Add(tekey, new UserOptionListDataList());
                }
                m_userOptionListData.DicCategortyOption[tekey].ListCategortyOption.Add(newOption);
            }

            System.DateTime dt1 = System.DateTime.Now;
            MLog.Log(LOG_LEVEL.LEVEL3, "OptionListConfirm " + (dt1 - dt).TotalSeconds.ToString() + " / " + m_OptionList.Count.ToString());
            AutoLoginCheck();
            lAUNCHER_STATE_TYPE = LAUNCHER_STATE_TYPE.LAUNCHER_START;
        }
    }

    /// <summary>
    /// Download callback for the option CSV: parses it into m_OptionList, writes a copy to the
    /// cache file through a string round-trip, then moves to OPTION_CONFIRM.
    /// </summary>
    private void OptionListDown(Byte[] data)
    {
        string strData = ZipHelper.ByteToString(data);
        m_OptionList = CSVReader.ReadCSV(strData);
        byte[] byteData = ZipHelper.StringToByte(strData);
        File.WriteAllBytes(Application.dataPath + OptionCsvPath, byteData);

        lAUNCHER_STATE_TYPE = LAUNCHER_STATE_TYPE.OPTION_CONFIRM;
    }

    /// <summary>
    /// Decides online or offline in this order: an active local server means offline; the web
    /// network manager's local-server flag means online; a cached earlier success means online;
    /// otherwise two public web endpoints are probed and success is cached. Any exception counts as
    /// offline. The probes are synchronous, so while offline each call holds the frame until they
    /// fail.
    /// </summary>
    public static bool CheckForInternetConnection()
    {
        try
        {
            if (LauncherManager.instance.m_localServer != null && LauncherManager.instance.m_localServer.m_CheckLocalServer)
            {
                return false;
            }
            if (WebNetworkManager.instance.m_loaclServer)
            {
                return true;
            }
            if (checkConnection)
            {
                return true;
            }
            if (new WebClient().OpenRead("https://www.baidu.com/") != null)
            {
                checkConnection = true;
                return true;
            }
            else if (new WebClient().OpenRead("http://google.com/generate_204") != null)
            {
                checkConnection = true;
                return true;
            }
            else
            {
                return false;
            }
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Skipped when a USB key is detected. Otherwise ensures the auto-login JSON exists, writing a
    /// default one first, then loads it and logs in with its stored ID and PW when its Login flag
    /// is true.
    /// </summary>
    void AutoLoginCheck()
    {
        if (m_keylokDriverWrapper.GetKeyCheckResult() == true)
        {
            return;
        }
        SystemDefines.AutoLogin autoLogin = null;
        if (!File.Exists(Application.dataPath + @"/AutoLogin/autologin.json"))
        {
            autoLogin = new SystemDefines.AutoLogin();
            DataManager.CreateJsonFile(strAutoLoginPath, strAutoLoginFile, JsonUtility.ToJson(autoLogin));
        }

        autoLogin = DataManager.LoadJsonFile<SystemDefines.AutoLogin>(strAutoLoginPath, strAutoLoginFile);

        if (autoLogin.Login == true)
        {
            NetworkManager.Instance.RequestLogin(autoLogin.ID, autoLogin.PW);
        }
    }

    /// <summary>
    /// Loads the auto-login JSON, creating a default first when missing, replaces ID and PW and
    /// writes it back, so the other fields, Login included, keep their stored values.
    /// </summary>
    public void AutoLoginSave(string ID, string PW)
    {
        SystemDefines.AutoLogin autoLogin = null;
        if (File.Exists(Application.dataPath + @"/AutoLogin/autologin.json") == false)
        {
            autoLogin = new SystemDefines.AutoLogin();
            DataManager.CreateJsonFile(strAutoLoginPath, strAutoLoginFile, JsonUtility.ToJson(autoLogin));
        }

        autoLogin = DataManager.LoadJsonFile<SystemDefines.AutoLogin>(strAutoLoginPath, strAutoLoginFile);
        autoLogin.ID = ID;
        autoLogin.PW = PW;
        DataManager.CreateJsonFile(strAutoLoginPath, strAutoLoginFile, JsonUtility.ToJson(autoLogin));
    }

    /// <summary>
    /// Performs one startup step per frame. Each download case first switches to its in-progress
    /// value so the request is not issued again on the next frame, and the download's callback sets
    /// the following state.
    /// </summary>
    void UPDATE_STATE()
    {
        string strType = "Release";

        switch (lAUNCHER_STATE_TYPE)
        {
            case LAUNCHER_STATE_TYPE._BEGIN:
                // With the local-server flag set, CheckForInternetConnection reports online, yet
                // startup still takes the offline path and works from cached files.
                bool InternetState = CheckForInternetConnection();
                if (WebNetworkManager.instance.m_loaclServer)
                {
                    InternetState = false;
                }
                Debug.Log(string.Format("Internet State : {0}", InternetState));
                if (InternetState)
                {
                    lAUNCHER_STATE_TYPE = LAUNCHER_STATE_TYPE.VERSIONFILE_CHECK;

                }
                else
                {
                    lAUNCHER_STATE_TYPE = LAUNCHER_STATE_TYPE.OPTION_CONFIRM;

                }
                break;
            case LAUNCHER_STATE_TYPE.VERSIONFILE_CHECK:
                VersionCheck();
                break;
            case LAUNCHER_STATE_TYPE.DOWNLOAD_VERSION:
                lAUNCHER_STATE_TYPE = LAUNCHER_STATE_TYPE.DOWNLOAD_VERSIONING;

                string url = string.Format(versionURL, strType);
                DownloadProject(url, VersionCheckDown);
                break;
            case LAUNCHER_STATE_TYPE.DOWNLOAD_CLIENTDATA:
                ClientDataDownload();
                break;
            case LAUNCHER_STATE_TYPE.DOWNLOAD_OPTIONLIST:
                lAUNCHER_STATE_TYPE = LAUNCHER_STATE_TYPE.DOWNLOAD_OPTIONLISTING;
                string strOptionUrl = string.Format(versionCsvURL, strType);
                DownloadProject(strOptionUrl, OptionListDown);
                break;
            case LAUNCHER_STATE_TYPE.VERSION_CONFIRM:
                VersionConfirm();
                break;
            case LAUNCHER_STATE_TYPE.LAUNCHER_UPDATEDOWNLOAD:
                // Moves to LAUNCHER_UPDATEPATCH before downloading; LauncherVersionCheckDown later
                // sends the flow back to DOWNLOAD_CLIENTDATA.
                lAUNCHER_STATE_TYPE = LAUNCHER_STATE_TYPE.LAUNCHER_UPDATEPATCH;

                string strUpdaterurl = string.Format(LauncherUpdaterURL, strType, "Win");
                DownloadProject(strUpdaterurl, LauncherVersionCheckDown);
                break;
            case LAUNCHER_STATE_TYPE.OPTION_CONFIRM:
                OptionListConfirm();
                break;
            case LAUNCHER_STATE_TYPE.BUNDLE_CHECK:
                BundleCheck();
                break;
            case LAUNCHER_STATE_TYPE.BUNDLE_DOWNLOAD:
                BundleDownload();
                break;
            case LAUNCHER_STATE_TYPE.BUNDLE_COMPLETE:
                BundleFileCheck();
                break;
            case LAUNCHER_STATE_TYPE.LAUNCHER_START:
                break;
            case LAUNCHER_STATE_TYPE._END:
                break;
        }
    }

    /// <summary>
    /// The license checks run before the state step, so the main UI opens as soon as a key or local
    /// server is seen, whatever step startup is on.
    /// </summary>
    void Update()
    {
        CheckLocalServer();
        KeylokCheckOpenMain();
        UPDATE_STATE();
    }

    /// <summary>
    /// Restores a profile written earlier by SaveProfile. The V2 file wins and is decrypted;
    /// otherwise the plain V1 file is read; with neither, a notice is shown and nothing changes.
    /// The content is split on '/' into SaveProfile's three fields: the first becomes the user
    /// info, the third is the saved option list.
    /// </summary>
    public void KeylokUsbDataRead()
    {
        string strFolderPath = string.Empty;
        string strFullPathDataV2 = Application.dataPath + strFolderPath + AccountInfoPathV2;
        string strFullPathDData = Application.dataPath + strFolderPath + AccountInfoPath;
        FileInfo UserInfoV2 = new FileInfo(strFullPathDataV2);
        FileInfo UserInfoFile = new FileInfo(strFullPathDData);
        if (!UserInfoV2.Exists && !UserInfoFile.Exists)
        {
            MainUIManager.instance.NoticeAlarm("After initial login, you need a simulator and data to run.");
            return;
        }

        string UserData = string.Empty;


        string strDatas = string.Empty;

        if (UserInfoV2.Exists)
        {
            UserData = ZipHelper.ByteToString(File.ReadAllBytes(strFullPathDataV2));
            UserData = CommonFunc.DecryptString(UserData, "ENCRYPTION_KEY");
        }
        else if (UserInfoFile.Exists)
        {
            UserData = ZipHelper.ByteToString(File.ReadAllBytes(strFullPathDData));
        }


        string[] strSpliteds = UserData.Split('/');

        MLog.Log(LOG_LEVEL.LEVEL1, string.Format("strUserInfo length : {0}", UserData.Length));

        string strUserInfo = strSpliteds[0];
        string strLoginTime = strSpliteds[1];
        string strOptionInfo = strSpliteds[2];
        NetworkManager.Instance.userInfo = JsonUtility.FromJson<UserInfo>(strUserInfo);

        UserOptionListDataList List = JsonUtility.FromJson<UserOptionListDataList>(strOptionInfo);
        // CSV options are added first, then the saved options as new copies without their State;
        // SetOption then applies each saved State to the first entry with that id, which is the
        // CSV-derived one when both exist.
        foreach (Dictionary<string, object> reader in m_OptionList)
        {
            var newOption = new Option();
            newOption.option_id = int.Parse(reader["option_id"].ToString());
            newOption.option_name = reader["option_name"].ToString();
            newOption.option_category = int.Parse(reader["option_category"].ToString());
            newOption.default_value = int.Parse(reader["default_value"].ToString());

            Dictionary<string, object> dic = new Dictionary<string, object>();

            OPTION_CATEGORY tekey = Option.GetCategory(newOption.option_id);
            if (m_userOptionListData.DicCategortyOption.ContainsKey(tekey) == false)
            {
                m_userOptionListData.DicCategortyOption.Add(tekey, new UserOptionListDataList());
            }
            m_userOptionListData.DicCategortyOption[tekey].ListCategortyOption.Add(newOption);
        }



        foreach (Option UserInfoOption in List.ListCategortyOption)
        {
            var newOption = new Option();
            newOption.option_id = UserInfoOption.option_id;
            newOption.option_name = UserInfoOption.option_name;
            newOption.option_category = UserInfoOption.option_category;
            newOption.default_value = UserInfoOption.default_value;

            Dictionary<string, object> dic = new Dictionary<string, object>();

            OPTION_CATEGORY tekey = Option.GetCategory(newOption.option_id);
            if (m_userOptionListData.DicCategortyOption.ContainsKey(tekey) == false)
            {
                m_userOptionListData.DicCategortyOption.Add(tekey, new UserOptionListDataList());
            }
            m_userOptionListData.DicCategortyOption[tekey].ListCategortyOption.Add(newOption);
        }

        foreach (Option UserInfoOption in List.ListCategortyOption)
        {
            SetOption(UserInfoOption.option_id, UserInfoOption.State);
        }

        // With options applied, the main screen closes and the simulator screen opens.
        MainUIManager.instance.UIClose(UI_TYPE.MAIN); // 메인 화면을 닫고
        MainUIManager.instance.UIOpen(UI_TYPE.SIMULATOR);
    }

    /// <summary>
    /// With _isNetwork, the stored local-server credentials are sent as a normal login. Without it,
    /// user info, CSV options and server options are filled in locally, each server status is
    /// applied through SetOption, and the simulator screen opens only when the subscription has not
    /// expired. A null Read result does nothing.
    /// </summary>
    public void ReadLocalServerInfo(bool _isNetwork)
    {
        LocalServerInfo info = m_localServer.Read();
        if (info == null) return;

        if (_isNetwork)
        {
            NetworkManager.Instance.RequestLogin(info.userId, info.password);
            return;
        }
        else
        {
            if (NetworkManager.Instance.userInfo == null)
                NetworkManager.Instance.userInfo = new UserInfo();

            NetworkManager.Instance.userInfo.userID = info.userId;
            NetworkManager.Instance.userInfo.expireTime = info.expireTime;

            var optionList = info.optionList;
            foreach (Dictionary<string, object> reader in m_OptionList)
            {
                var newOption = new Option();
                newOption.option_id = int.Parse(reader["option_id"].ToString());
                newOption.option_name = reader["option_name"].ToString();
                newOption.option_category = int.Parse(reader["option_category"].ToString());
                newOption.default_value = int.Parse(reader["default_value"].ToString());

                OPTION_CATEGORY tekey = Option.GetCategory(newOption.option_id);
                if (m_userOptionListData.DicCategortyOption.ContainsKey(tekey) == false)
                {
                    m_userOptionListData.DicCategortyOption.Add(tekey, new UserOptionListDataList());
                }
                m_userOptionListData.DicCategortyOption[tekey].ListCategortyOption.Add(newOption);
            }

            foreach (var option in optionList)
            {
                OPTION_CATEGORY tkey = Option.GetCategory(option.optionId);
                Option newOption = new Option();
                newOption.option_id = option.optionId;
                newOption.option_name = option.optionName;
                newOption.State = option.status;
                newOption.option_category = (int)tkey;

                if (m_userOptionListData.DicCategortyOption.ContainsKey(tkey) == false)
                {
                    m_userOptionListData.DicCategortyOption.Add(tkey, new UserOptionListDataList());
                }
                m_userOptionListData.DicCategortyOption[tkey].ListCategortyOption.Add(newOption);
            }

            foreach (var option in info.optionList)
            {
                SetOption(option.optionId, option.status);
            }

            // expireTime counts seconds since the Unix epoch; a value of 0 gives the epoch itself,
            // which lies before now, so the expiry notice shows and the screens stay as they are.
            System.DateTime expireTime = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
            expireTime = expireTime.AddSeconds(info.expireTime);
            if (expireTime < System.DateTime.Now)
            {
                MainUIManager.instance.NoticeAlarm($"Receive Error : {WebMsg.WEB_LOGIC_ERROR_TYPE.SUBSCRIBE_EXPIRE}");
                return;
            }

            MainUIManager.instance.UIClose(UI_TYPE.MAIN); // 메인 화면을 닫고
            MainUIManager.instance.UIOpen(UI_TYPE.SIMULATOR);
        }
    }

    /// <summary>
    /// Opens the main screen in USB login mode once, when a key is detected and the simulator
    /// screen is closed. In USB login mode, more than 100 failed key checks open the license
    /// warning unless it is already showing.
    /// </summary>
    void KeylokCheckOpenMain()
    {
        if (m_keylokDriverWrapper.GetKeyCheckResult() && MainUIManager.instance.UIOpenChecked(UI_TYPE.SIMULATOR) == false && UsbInit == false)
        {
            UsbInit = true;

            MainUIManager.instance.UIOpen(UI_TYPE.MAIN, new UIMain.MainParam(LOGIN_STATETYPE.LOGIN_USB));
        }

        if (LOGIN_STATE == LOGIN_STATETYPE.LOGIN_USB && m_keylokDriverWrapper.GetFalseCount() > 100)
        {
            if (MainUIManager.instance.UIOpenChecked(UI_TYPE.WARNINGKEYLOK) == false)
            {
                MainUIManager.instance.UIOpen(UI_TYPE.WARNINGKEYLOK, new DlgWarningKeyLock.WarningParam("License Not Detected", "Please check your computer's USB connection", 15f));
            }
        }
    }

    /// <summary>
    /// Creates and starts the local server on the first frame. When it is detected and the
    /// simulator screen is closed, the main screen opens once in local-server mode; in that mode
    /// more than 30 failures open the same license warning.
    /// </summary>
    void CheckLocalServer()
    {
        if (m_localServer == null)
        {
            m_localServer = new LocalServer();
            m_localServer.CheckLocalServer_StandaloneMode(false);
            m_localServer.OnStart();
        }

        if (m_localServer.m_CheckLocalServer && MainUIManager.instance.UIOpenChecked(UI_TYPE.SIMULATOR) == false && localServerInit == false)
        {
            localServerInit = true;

            MainUIManager.instance.UIOpen(UI_TYPE.MAIN, new UIMain.MainParam(LOGIN_STATETYPE.LOGIN_LOCALSERVER));
        }

        if (LOGIN_STATE == LOGIN_STATETYPE.LOGIN_LOCALSERVER && m_localServer.m_falseCount > 30)
        {
            if (MainUIManager.instance.UIOpenChecked(UI_TYPE.WARNINGKEYLOK) == false)
            {
                MainUIManager.instance.UIOpen(UI_TYPE.WARNINGKEYLOK, new DlgWarningKeyLock.WarningParam("License Not Detected", "Please check your computer's USB connection", 15f));
            }
        }
    }

    void SetUSBOptionList()
    {
        UsbInit = true;

        LicenseInfo LcsInfo = m_keylokDriverWrapper.LcsInfo;
        if (CommonFunc.GetUSBLicense(LcsInfo.MajNum, LcsInfo.MinMum) == UsbOption_SUBCATEGORY.MASTER)
        {
            var enumerator = m_userOptionListData.DicCategortyOption.GetEnumerator();
            while (enumerator.MoveNext())
            {
                foreach (var item in enumerator.Current.Value.ListCategortyOption)
                {
                    SetOption(item.option_id, 1);
                }
            }


        }
    }

    /// <param name="s3Object">다운로드 될 PATH정보 포함된 S3Object</param>
    /// <param name="progress"></param>
    /// <param name="CompleteAction">DOWNLOAD COMPLETE시 불러올 callback 함수</param>
    public void DownLoadProject(S3Object s3Object, System.Action<float> progress = null, System.Action CompleteAction = null)
    {
        // Downloads a simulator archive from the project base URL; DownLoadFileSave names the file
        // from DownloadingObject and then calls the stored completion action.
        m_CompleteAction = CompleteAction;

        DownloadingObject = s3Object;
        DownloadProject(DownLoadProjectURL + s3Object.Key, DownLoadFileSave, progress);
    }

    public void DownLoadProject(S3Object s3Object, System.Action<byte[]> SaveAction = null)
    {
        // Same URL, but the caller's SaveAction receives the bytes and the shared download fields
        // are left untouched.
        DownloadProject(DownLoadProjectURL + s3Object.Key, SaveAction);
    }

    private void DownLoadFileSave(Byte[] data)
    {
        // The file is named from the full build name plus ".zip", such as
        // "Simulator_1.2.3_Window.zip", the same name InstallProject later unpacks.
        File.WriteAllBytes(ProjectPath + "/" + GetSimulatorVersion(DownloadingObject) + ".zip", data);
        if (m_CompleteAction != null)
        {
            m_CompleteAction();
        }
    }

    /// <summary>
    /// Lists installed builds by folder name under Project/Simulator, each reduced to the token
    /// between its first two underscores; an absent folder gives an empty list.
    /// </summary>
    public List<string> GetInstallVersion()
    {
        List<string> versionList = new List<string>();

        DirectoryInfo dirOut = new DirectoryInfo(ProjectPath + @"Simulator/");

        if (dirOut.Exists)
        {
            foreach (DirectoryInfo dir in dirOut.GetDirectories())
            {
                versionList.Add(GetSimulatorVersion(dir.Name));
            }
        }

        return versionList;
    }

    /// <param name="s3Object"></param>
    /// <param name="action">압축해제 완료 시점에 불릴 함수</param>
    /// <param name="progressAction">압축해제 작업 진행상태</param>
    public void InstallProject(S3Object s3Object, System.Action action, System.Action<float> progressAction)
    {
        // Passes the full build name rather than the bare version, so the archive path matches the
        // name DownLoadFileSave used.
        InstallProject(GetSimulatorVersion(s3Object), action, progressAction);
    }

    /// <summary>
    /// Unzips Project/&lt;strVersion&gt;.zip into Project/Simulator/, creating both folders when
    /// needed; progressAction receives unzip progress and action runs when extraction completes.
    /// </summary>
    public void InstallProject(string strVersion, System.Action action, System.Action<float> progressAction)
    {
        string strPath = Application.dataPath + @"/Project/";
        string strPathVersion = strPath + strVersion;

        DirectoryInfo CreateFolder = new DirectoryInfo(strPath);
        if (!CreateFolder.Exists)
        {
            CreateFolder.Create();
        }

        strPath += @"Simulator/";
        CreateFolder = new DirectoryInfo(strPath);
        if (!CreateFolder.Exists)
        {
            CreateFolder.Create();
        }

        LinuxPermissionSet();

        Debug.Log("Start Zip ExtractToDirectory");

        StartCoroutine(ZipHelper.UnZipFilesAsync(strPathVersion + ".zip", strPath, null, true, progressAction, action));

    }

    public void LinuxPermissionSet()
    {
    }

    /// <summary>
    /// Starts bash with strPath as its argument and no window, without waiting; disposing the
    /// Process object at once releases the handle and leaves the script running.
    /// </summary>
    public void ShellExe(string strPath)
    {
        Debug.Log("ShellExe " + strPath);

        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo()
        {
            FileName = "/bin/bash",
            UseShellExecute = false,
            Arguments = strPath,
            RedirectStandardOutput = false,
            CreateNoWindow = true
        }).Dispose();
    }
    /// <summary>
    /// Resolves the executable for the object's build; when found, marks the simulator screen as
    /// playing and, without a USB key, asks the server to start this version, or with one, starts
    /// it locally. A missing build folder stops here after SetStartProjectPath reports it.
    /// </summary>
    public void ProjectStart(S3Object s3Object)
    {
        StartObject = s3Object;

        if (SetStartProjectPath(GetSimulatorVersion(StartObject)))
        {
            MainUIManager.instance.UiSetParam(UI_TYPE.SIMULATOR, new UISimulator.SimulatorParam_PlaySimulator(true));

            if (LauncherManager.instance.GetKeylokCheck() == false)
            {
                NetworkManager.Instance.RequestSimulatorStart(GetSimulatorVersion(StartObject));
            }
            else
            {
                SimulatorStart(GetSimulatorVersion(StartObject));
            }
        }
    }

    public void ProjectStart(string strVersion)
    {
        // Always goes through the server request, whatever SetStartProjectPath returns.
        MainUIManager.instance.UiSetParam(UI_TYPE.SIMULATOR, new UISimulator.SimulatorParam_PlaySimulator(true));
        SetStartProjectPath(strVersion);
        NetworkManager.Instance.RequestSimulatorStart(strVersion);
    }

    public void LocalProjectStart(string strVersion)
    {
        // Starts locally without the server; SimulatorStart checks again that the executable
        // exists.
        MainUIManager.instance.UiSetParam(UI_TYPE.SIMULATOR, new UISimulator.SimulatorParam_PlaySimulator(true));
        SetStartProjectPath(strVersion);
        SimulatorStart(strVersion);
    }

    string strStartProjectPath = string.Empty;
    /// <summary>
    /// Saves the chosen version in PlayerPrefs and stores the first ".exe" in
    /// Project/Simulator/&lt;version&gt; as strStartProjectPath. A folder with no such file leaves
    /// the folder path itself, so SimulatorStart's File.Exists fails and reports no simulator
    /// installed. A missing folder is reported at once and returns false.
    /// </summary>
    bool SetStartProjectPath(string strVersion)
    {
        Debug.Log("strVersion " + strVersion);

        PlayerPrefs.SetString("STARTVERSION", strVersion);
        string strPath = ProjectPath + @"/Simulator/" + strVersion;

        DirectoryInfo dir = new DirectoryInfo(strPath);
        if (!dir.Exists)
        {
            strStartProjectPath = string.Empty;
            SimulatorControlManager.instance.SetControlState(LAUNCHER_STAGE.LOGIN_SUCCESS, LAUNCHER_COMMAND.SIMULATOR_EXE.ToString(), CONTROL_RESULT.No_simulator_installed);
            return false;
        }

        FileInfo[] files_target = dir.GetFiles();
        for (int i = 0; i < files_target.Length; i++)
        {
            if (files_target[i].Name.Contains(".exe"))
            {
                strPath = files_target[i].FullName;
                break;
            }
        }

        strStartProjectPath = strPath;
        Debug.Log("ProjectStart " + strPath);
        return true;
    }

    /// <summary>
    /// Reports the start result to the control manager; on success it sends the state, saves the
    /// profile and launches the process through ProcessCheck.
    /// </summary>
    public void SimulatorStart(string strVersion)
    {
        if (File.Exists(strStartProjectPath) == false)
        {
            SimulatorControlManager.instance.SetControlState(LAUNCHER_STAGE.LOGIN_SUCCESS, LAUNCHER_COMMAND.SIMULATOR_EXE.ToString(), CONTROL_RESULT.No_simulator_installed);
            return;
        }

        SimulatorControlManager.instance.SetControlState(LAUNCHER_STAGE.LOGIN_SUCCESS, LAUNCHER_COMMAND.SIMULATOR_EXE.ToString(), CONTROL_RESULT.success);
        SimulatorControlManager.instance.SendControlState();
        SaveProfile(strVersion);

        StartCoroutine(ProcessCheck());
    }


    Process SimulatorProcess;
    /// <summary>
    /// True only while a started simulator process is still running.
    /// </summary>
    public bool SimulatorStartCheck()
    {
        return SimulatorProcess != null && !SimulatorProcess.HasExited;
    }

    Process MapViewerProcess;
    public bool MapViewerStartCheck()
    {
        return MapViewerProcess != null;
    }

    /// <summary>
    /// Waits half a second, releases the control manager, waits again, then starts the executable
    /// and polls once per frame until it exits; afterwards it reports the quit, reinitializes the
    /// control manager and clears the playing flag on the simulator screen.
    /// </summary>
    IEnumerator ProcessCheck()
    {

        yield return new WaitForSeconds(0.5f);
        SimulatorControlManager.instance.Release();

        yield return new WaitForSeconds(0.5f);

        SimulatorProcess = System.Diagnostics.Process.Start(strStartProjectPath);

        while (SimulatorProcess.HasExited == false) // 심뮬레이터 OFF
        {
            yield return null;
        }

        SimulatorControlManager.instance.SetStatus(LAUNCHER_STATUS2.SIMULATORQUITSUCCES.ToString());
        SimulatorControlManager.instance.Initialize();

        MainUIManager.instance.UiSetParam(
                UI_TYPE.SIMULATOR,
                new UISimulator.SimulatorParam_PlaySimulator(false)
                );
    }
    List<Process> processList = new List<Process>();
    /// <summary>
    /// Tracks each started process so Release can kill it on quit; a null start result is not
    /// tracked.
    /// </summary>
    public void ProcessStart(string strPath, string strKey = null)
    {
        Process newProcess = System.Diagnostics.Process.Start(strPath, strKey);

        if (newProcess != null)
        {
            processList.Add(newProcess);
        }
    }
    /// <summary>
    /// Writes the account file KeylokUsbDataRead reads: user info JSON, additional option JSON and
    /// a JSON list of all options, joined by '/'. A format number derived from the version decides
    /// the target: above 3 the text is encrypted into the V2 file, otherwise written plain into V1.
    /// Nothing is written while offline.
    /// </summary>
    void SaveProfile(string strVersion)
    {
        Addition_Option addition_Option = new Addition_Option();

        addition_Option.bUSB = LauncherManager.instance.GetKeylokCheck();
        addition_Option.Password = PW;

        if (m_keylokDriverWrapper.GetKeyCheckResult())
        {
            LicenseInfo LcsInfo = m_keylokDriverWrapper.LcsInfo;
            var SubCategory = CommonFunc.GetUSBLicense(LcsInfo.MajNum, LcsInfo.MinMum);
            addition_Option.UsbOption_SUBCATEGORY = SubCategory;
        }

        string strUserData = JsonUtility.ToJson(NetworkManager.Instance.userInfo);
        string strAdditionData = JsonUtility.ToJson(addition_Option);

        UserOptionListDataList UserOptiondata = new UserOptionListDataList();

        string[] strVerStrings = GetSimulatorVersion(strVersion).Split('.');

        int newOptionType = 3;

        // The version goes through GetSimulatorVersion and is split on '.', so
        // "Simulator_1.5.0_Window" gives 5 and the V2 format. When the second part is not a number
        // TryParse leaves 0; then a third part longer than four characters that parses as yyMMdd
        // sets 4 or 3 around a fixed cutoff date, and a shorter one keeps 0.
        if (!int.TryParse(strVerStrings[1], out newOptionType))
        {
            if (strVerStrings[2].Length > 4)
            {
                DateTime dtVersion;
                if (DateTime.TryParseExact(
                    strVerStrings[2],
                    "yyMMdd",
                    null,
                    System.Globalization.DateTimeStyles.None,
                    out dtVersion
                    ))
                {
                    if (dtVersion.Date >= new DateTime(2022, 8, 1))
                    {
                        newOptionType = 4;
                    }
                    else
                    {
                        newOptionType = 3;
                    }
                }
                else
                {
                    newOptionType = 3;
                }
            }
        }

        // Options from every category are flattened into one list for the saved profile.
        var enumerator = m_userOptionListData.DicCategortyOption.GetEnumerator();
        while (enumerator.MoveNext())
        {
            UserOptiondata.ListCategortyOption.AddRange(enumerator.Current.Value.ListCategortyOption);
        }

        string strOptiondata = JsonUtility.ToJson(UserOptiondata);
        string strdata = strUserData + "/" + strAdditionData + "/" + strOptiondata;
        string Encodedata = string.Empty;

        string DataPath = string.Empty;
        if (newOptionType > 3)
        {
            Encodedata = CommonFunc.EncryptString(strdata, "ENCRYPTION_KEY");
            DataPath = AccountInfoPathV2;
        }
        else
        {
            Encodedata = strdata;
            DataPath = AccountInfoPath;
        }

        Debug.Log("Data length : " + Encodedata.Length);

        string strFolderPath = string.Empty;

        Debug.Log("Account Path : " + Application.dataPath + strFolderPath + DataPath);
        if (CheckForInternetConnection())
        {
            File.WriteAllBytes(Application.dataPath + strFolderPath + DataPath, ZipHelper.StringToByte(Encodedata));
        }
    }


    /// <summary>
    /// Gives the just-started updater half a second before the launcher quits.
    /// </summary>
    IEnumerator StartProject()
    {
        yield return new WaitForSeconds(0.5f);
        Application.Quit();
    }
    /// <summary>
    /// Logs the URL and starts the in-memory Post; the result reaches the caller only through
    /// action.
    /// </summary>
    public void DownloadProject(string strUrl, System.Action<byte[]> action = null, System.Action<float> progress = null)
    {
        Debug.Log(string.Format("[LauncherManager] {0} DownLoad Url", strUrl));
        StartCoroutine(Post(strUrl, action, progress));
    }

    /// <summary>
    /// Downloads strUrl into memory, forwarding progress each frame. On success it shows the timing
    /// in tx2 and passes the bytes to action; on error action is not called. The using declaration
    /// disposes the request when the coroutine ends.
    /// </summary>
    public IEnumerator Post(string strUrl, System.Action<byte[]> action = null, System.Action<float> progress = null)
    {
        System.DateTime StartTime = System.DateTime.Now;
        using UnityWebRequest www = UnityWebRequest.Get(strUrl);
        var asyncOp = www.SendWebRequest();

        yield return StartCoroutine(DownloadProgress(asyncOp, progress));

        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.Log(www.error);
            // A start step's download failed: the start goes on as it does with no connection.
            if (lAUNCHER_STATE_TYPE == LAUNCHER_STATE_TYPE.DOWNLOAD_VERSIONING || lAUNCHER_STATE_TYPE == LAUNCHER_STATE_TYPE.DOWNLOAD_OPTIONLISTING || lAUNCHER_STATE_TYPE == LAUNCHER_STATE_TYPE.LAUNCHER_UPDATEPATCH)
            {
                lAUNCHER_STATE_TYPE = LAUNCHER_STATE_TYPE.OPTION_CONFIRM;
            }
        }
        else
        {

            System.DateTime dt = System.DateTime.Now;
            tx2.text = "DownloadProject " + strUrl + (dt - StartTime).TotalSeconds.ToString();

            if (action != null)
            {
                action(www.downloadHandler.data);
            }
        }
    }

    /// <summary>
    /// Same download, but action also receives the name and folder to save to, and actionEnd runs
    /// with strName after success or failure alike, so follow-up work such as unzipping runs either
    /// way.
    /// </summary>
    public IEnumerator Post(string strUrl, string strName, string strPath, System.Action<byte[], string, string> action = null, System.Action<float> progress = null, System.Action<string> actionEnd = null)
    {
        System.DateTime StartTime = System.DateTime.Now;
        using UnityWebRequest www = UnityWebRequest.Get(strUrl);
        var asyncOp = www.SendWebRequest();

        yield return StartCoroutine(DownloadProgress(asyncOp, progress));

        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.Log(www.error);
        }
        else
        {

            System.DateTime dt = System.DateTime.Now;
            tx2.text = "DownloadProject " + strUrl + (dt - StartTime).TotalSeconds.ToString();

            if (action != null)
            {
                action(www.downloadHandler.data, strName, strPath);
            }
        }
        if (actionEnd != null)
        {
            actionEnd(strName);
        }
    }

    /// <summary>
    /// Reports operation.progress, from 0 to 1, each frame until the request is done; a null
    /// callback just waits.
    /// </summary>
    IEnumerator DownloadProgress(UnityWebRequestAsyncOperation operation, System.Action<float> progress = null)
    {
        while (!operation.isDone)
        {
            if (progress != null)
            {
                progress(operation.progress);
            }

            yield return null;
        }
    }

    /// <summary>
    /// Streams the response straight to Application.dataPath + strPath + strName instead of holding
    /// it in memory; removeFileOnAbort deletes the partial file when the request is aborted.
    /// Progress is reported per file name, and actionEnd runs after success or failure.
    /// </summary>
    public IEnumerator Postprogress(string strUrl, string strName, string strPath, System.Action<byte[], string, string> action = null, System.Action<string, float> progress = null, System.Action<string> actionEnd = null)
    {
        System.DateTime StartTime = System.DateTime.Now;
        using UnityWebRequest www = UnityWebRequest.Get(strUrl);
        var dl = new DownloadHandlerFile(Application.dataPath + strPath + strName);
        dl.removeFileOnAbort = true;
        www.downloadHandler = dl;
        var asyncOp = www.SendWebRequest();
        yield return StartCoroutine(DownloadProgress(asyncOp, strName, progress));


        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.Log(www.error);
        }
        else
        {

            System.DateTime dt = System.DateTime.Now;
            tx2.text = "DownloadProject " + strUrl + (dt - StartTime).TotalSeconds.ToString();

        }
        if (actionEnd != null)
        {
            actionEnd(strName);
        }
        dl.Dispose();
        www.Dispose();

    }

    IEnumerator DownloadProgress(UnityWebRequestAsyncOperation operation, string strName, System.Action<string, float> progress = null)
    {
        while (!operation.isDone)
        {
            if (progress != null)
            {
                progress(strName, operation.progress);
            }

            yield return null;
        }
    }

    public bool SimulatorInstallCheck(S3Object Version)
    {
        string strVersion = GetSimulatorVersion(Version);
        return SimulatorInstallCheck(strVersion);
    }

    /// <summary>
    /// Accepts a folder name or a bare version: checks Project/Simulator/&lt;strVersion&gt;, then
    /// Simulator_&lt;strVersion&gt;_Window, so "1.2.3" matches a folder named
    /// Simulator_1.2.3_Window.
    /// </summary>
    public bool SimulatorInstallCheck(string strVersion)
    {
        DirectoryInfo dirOut = new DirectoryInfo(ProjectPath + @"Simulator/" + strVersion);
        if (!dirOut.Exists)
        {
            string strFormat = "Simulator_{0}_Window";
            dirOut = new DirectoryInfo(ProjectPath + @"Simulator/" + string.Format(strFormat, strVersion));
        }
        return dirOut.Exists;
    }

    public bool MgeoInstallCheck(S3Object Version)
    {
        string strVersion = GetMgeoVersion(Version);
        return MgeoInstallCheck(strVersion);
    }

    /// <summary>
    /// Checks for MgeoViewer/&lt;strVersion&gt; under Application.dataPath.
    /// </summary>
    public bool MgeoInstallCheck(string strVersion)
    {
        DirectoryInfo dirOut = new DirectoryInfo(Application.dataPath + @"/MgeoViewer/" + strVersion);
        return dirOut.Exists;
    }



    public bool GetKeylokCheck()
    {
        return m_keylokDriverWrapper.GetKeyCheckResult();
    }

    public bool GetLocalServerCheck()
    {
        return m_localServer.m_CheckLocalServer;
    }


    /// <summary>
    /// Takes the fourth '/'-separated key segment without ".zip", so
    /// "a/b/c/Simulator_1.2.3_Window.zip" gives "Simulator_1.2.3_Window"; keys with fewer than four
    /// segments throw.
    /// </summary>
    public string GetSimulatorVersion(S3Object Version)
    {
        Debug.Log("GetSimulatorVersion " + Version.Key);
        return Version.Key.Split('/')[3].Replace(".zip", "");
    }

    /// <summary>
    /// Returns the text between the first and second underscore, so "Simulator_1.2.3_Window" gives
    /// "1.2.3"; a name without an underscore throws.
    /// </summary>
    public string GetSimulatorVersion(string strFullVersionName)
    {
        return strFullVersionName.Split('_')[1];
    }

    /// <summary>
    /// Takes the last key segment without ".zip", splits it on '_' and returns the third part from
    /// the end, so "Viewer_2.1_win_x64.zip" gives "2.1".
    /// </summary>
    public string GetMgeoVersion(S3Object Version)
    {
        Debug.Log("GetMgeoVersion " + Version.Key);
        var strPaths = Version.Key.Split('/');
        var strSubPaths = strPaths[strPaths.Length - 1].Replace(".zip", "").Split('_');
        return strSubPaths[strSubPaths.Length - 3];
    }

    public string GetMgeoVersion(string strFullVersionName)
    {
        return strFullVersionName.Split('_')[1];
    }



    public void DeleteSimulator(S3Object s3Object)
    {
        // Both calls reduce the key to the bare version, such as "1.2.3", which is what the string
        // overload compares against.
        string strversion = GetSimulatorVersion(GetSimulatorVersion(s3Object));

        DeleteSimulator(strversion);

    }

    public void DeleteBundle(S3Object s3Object)
    {
        string strversion = GetSimulatorVersion(GetSimulatorVersion(s3Object));

        DeleteBundle(strversion);

    }
    public void DeleteBundle(string strVersion)
    {
        // Recursively deletes Bundle/<strVersion>/ when present.
        DirectoryInfo dirOut = new DirectoryInfo(Application.dataPath + @"/Bundle/" + strVersion + @"/");

        if (dirOut.Exists)
        {
            dirOut.Delete(true);
        }
    }
    /// <summary>
    /// Deletes the first installed folder whose version token equals strVersion and stops; the
    /// Simulator folder must exist.
    /// </summary>
    public void DeleteSimulator(string strVersion)
    {
        DirectoryInfo di = new DirectoryInfo(ProjectPath + @"Simulator/");

        foreach (var item in di.GetDirectories())
        {
            string strFolder = item.Name;

            if (strVersion.Equals(GetSimulatorVersion(strFolder)))
            {
                item.Delete(true);
                return;
            }

        }
    }

    /// <summary>
    /// Online only: removes installed builds whose version no longer appears in the S3 release
    /// list. With releases 1.2 and 1.3 and folders Simulator_1.1_Window and Simulator_1.3_Window,
    /// only the 1.1 folder is deleted. Every installed folder name must contain an underscore for
    /// GetSimulatorVersion.
    /// </summary>
    public void DeleteSimulatorOldVersion()
    {
        if (!CheckForInternetConnection())
        {
            return;
        }

        List<S3Object> DownLoadVersions = S3Loader.instance.m_ListReleaseVersions;
        List<string> serverVersion = new List<string>();
        for (int i = 0; i < DownLoadVersions.Count; i++)
        {
            serverVersion.Add(GetSimulatorVersion(GetSimulatorVersion(DownLoadVersions[i])));
        }


        DirectoryInfo di = new DirectoryInfo(ProjectPath + @"Simulator/");
        if (!di.Exists)
        {
            di.Create();
        }



        List<string> InstallVersion = new List<string>();
        DirectoryInfo[] folderSimulator = di.GetDirectories();
        for (int i = 0; i < folderSimulator.Length; i++)
        {
            string strFolder = folderSimulator[i].Name;
            InstallVersion.Add(GetSimulatorVersion(strFolder));
        }

        List<string> RemoveVersion = new List<string>();

        foreach (var item in InstallVersion)
        {
            if (serverVersion.FindIndex(x => x.Equals(item)) == -1)
            {
                RemoveVersion.Add(item);
            }
        }

        List<DirectoryInfo> Removes = new List<DirectoryInfo>();

        for (int i = 0; i < folderSimulator.Length; i++)
        {
            string strFolderVersion = GetSimulatorVersion(folderSimulator[i].Name);


            foreach (var reitem in RemoveVersion)
            {
                if (strFolderVersion.Equals(reitem))
                {
                    Removes.Add(folderSimulator[i]);
                }

            }
        }

        while (Removes.Count != 0)
        {
            var item = Removes[0];
            item.Delete(true);
            Removes.Remove(item);
        }



    }

    /// <summary>
    /// Defers the login until startup reaches LAUNCHER_START, polling once a frame.
    /// </summary>
    public void WaitLogin(string ID, string PW)
    {
        StartCoroutine(co_WaitLogin(ID, PW));
    }

    IEnumerator co_WaitLogin(string ID, string PW)
    {
        while (LauncherManager.instance.lAUNCHER_STATE_TYPE != LAUNCHER_STATE_TYPE.LAUNCHER_START)
        {
            yield return null;
        }

        NetworkManager.Instance.RequestLogin(ID, PW);
    }

    /// <summary>
    /// Defers selecting a build on the simulator screen until LAUNCHER_START; the S3 object is used
    /// when given, otherwise strVersion.
    /// </summary>
    public void WaitSelect(S3Object s3Object, string strVersion = null)
    {
        StartCoroutine(co_WaitSelect(s3Object, strVersion));
    }

    IEnumerator co_WaitSelect(S3Object s3Object, string strVersion = null)
    {
        while (LauncherManager.instance.lAUNCHER_STATE_TYPE != LAUNCHER_STATE_TYPE.LAUNCHER_START)
        {
            yield return null;
        }
        if (s3Object != null)
        {
            MainUIManager.instance.UiSetParam(UI_TYPE.SIMULATOR, new UISimulator.SimulatorParam_Control(UIControl_Type.SELECT, s3Object));
        }
        else
        {
            MainUIManager.instance.UiSetParam(UI_TYPE.SIMULATOR, new UISimulator.SimulatorParam_Control(UIControl_Type.SELECT, strVersion));
        }
    }
}
