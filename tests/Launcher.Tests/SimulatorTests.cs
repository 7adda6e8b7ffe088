/*
 * Covers the simulator builds the launcher handles: download, install, local start, deletion,
 * version selection and the account file written at start. Scene points the asset host at the
 * onebuild bucket, so a listed key downloads from the folder it was listed from; it then starts
 * the launcher, lists the builds, opens the simulator screen and sets a user. Install writes a
 * runnable shell script as Simulator.exe straight into an install folder, skipping the download.
 * Starting a build puts the screen into its playing state, which the tests watch to see the
 * process end.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Amazon.S3.Model;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

// Simulator builds, the account file, the control status and the simulator screen.
public class SimulatorTests : LauncherTest
{
    /// <summary>
    /// V2 names a build that gets the encrypted account file; a later test shows that a build lower
    /// by one in the last part of that segment gets only the plain file.
    /// </summary>
    const string Build = "Simulator_1.0.0_Window", Key = "Asset/Simulator/Release/" + Build + ".zip", V2 = "Simulator_1.a.220801_Window";
    string Sim => Data + "/Project/Simulator/";
    string Bucket => Root + "/buckets/onebuild/";
    UISimulator Screen;
    bool Playing => Screen.m_goPlaying.activeSelf;
    bool Started => Launcher.lAUNCHER_STATE_TYPE == LAUNCHER_STATE_TYPE.LAUNCHER_START;

    // The started launcher, builds listed from the bucket (the asset host serves it), a user, the screen.
    S3Object Scene(params string[] keys)
    {
        Put(Data + "/Version/optionList.byte", "option_id,option_name,option_category,default_value\n1001,city,1,0\n2001,sedan,2,0\n");
        // The asset host reads the bucket folder here, so downloads find the same zips that the
        // listing found.
        UnityWebRequest.HostMap["assets.example"] = "file://" + Bucket;
        // Each zip holds Simulator.exe in a folder named after the build, which the install
        // unpacks under Project/Simulator.
        foreach (string k in keys) PutZip(Bucket + k, Path.GetFileNameWithoutExtension(k) + "/Simulator.exe", "#!/bin/sh\n");
        StartScene();
        S3.GetObjects();
        // Waits for both the full listing and the finished start before the screen is opened.
        Assert.True(RunUntil(() => S3.m_ListReleaseVersions.Count == keys.Length && Started));
        Screen = (UISimulator)MainUIManager.instance.UIOpen(UI_TYPE.SIMULATOR);
        NetworkManager.Instance.userInfo = new UserInfo { userIDX = 7, userID = "demo" };
        // Returns the first listed build, or null when no keys were given.
        return keys.Length > 0 ? S3.m_ListReleaseVersions[0] : null;
    }

    string Install(string folder, string script = "#!/bin/sh\nexec sleep 1\n")
    {
        // Mode 0b111_101_101 is rwxr-xr-x, so the script can be started as a process; the default
        // script exits after 1 second.
        File.SetUnixFileMode(Put(Sim + folder + "/Simulator.exe", script), (UnixFileMode)0b111_101_101);
        return folder;
    }

    [Fact]
    public void DownloadWritesTheZipWithProgressAndHandsTheBytesOn()
    {
        var build = Scene(Key);
        float progress = -1;
        bool done = false;
        byte[] bytes = null;
        Launcher.DownLoadProject(build, p => progress = p, () => done = true);
        // Two downloads of the same build run at once, one reporting progress and completion and
        // one handing on the bytes.
        Launcher.DownLoadProject(build, b => bytes = b);

        Assert.True(RunUntil(() => done && bytes != null));
        Assert.True(progress >= 0);
        // The bytes handed on must equal both the zip written under Project and the object in the
        // bucket.
        Assert.Equal(bytes, File.ReadAllBytes(Data + "/Project/" + Build + ".zip"));
        Assert.Equal(File.ReadAllBytes(Bucket + Key), bytes);
    }

    [Fact]
    public void InstallUnzipsTheDownloadedBuildKeepingItsRunBit()
    {
        var build = Scene(Key, Key.Replace("1.0.0", "1.1.0"));
        float progress = 0;
        bool done = false;
        // The calls are chained through callbacks, so the second build is downloaded before the
        // first one is installed.
        Launcher.DownLoadProject(build, null, () => Launcher.DownLoadProject(S3.m_ListReleaseVersions[1], null,
            () => Launcher.InstallProject(build, () => done = true, p => progress = p)));

        Assert.True(RunUntil(() => done));
        Assert.Equal(1f, progress);
        // Running the unpacked script proves the run bit survived extraction.
        Assert.True(Process.Start(Sim + Build + "/Simulator.exe").WaitForExit(5000));
        Assert.Equal(new[] { "1.0.0" }, Launcher.GetInstallVersion());
        // The install check accepts either the listed object or a bare version string.
        Assert.True(Launcher.SimulatorInstallCheck(build) && Launcher.SimulatorInstallCheck("1.0.0"));
        Directory.CreateDirectory(Data + "/MgeoViewer/1.2");
        // An MgeoViewer folder named by the version in the key, here 1.2, is enough for the build
        // to count as installed.
        Assert.True(Launcher.MgeoInstallCheck(new S3Object { Key = "m/MgeoViewer_1.2_win_x64.zip" }));
        Assert.Equal("1.2", Launcher.GetMgeoVersion("MgeoViewer_1.2_win"));
    }

    [Fact]
    public void LocalStartRunsTheBuildReportsAndSavesTheAccount()
    {
        // A UDP socket on a free port takes the controller's place; the control manager's port is
        // pointed at it so its messages can be read here.
        using var controller = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        controller.Client.ReceiveTimeout = 5000;
        IPEndPoint from = null;
        // Receive blocks up to the 5 second timeout and throws if nothing arrives.
        string Received() => ZipHelper.ByteToString(controller.Receive(ref from));
        Scene();
        var control = SimulatorControlManager.instance;
        control.m_nControllerPort = ((IPEndPoint)controller.Client.LocalEndPoint).Port;
        // Online, the start also writes the account file that is checked below.
        SetOnline(true);

        Launcher.LocalProjectStart(Install(Build));
        Assert.True(Playing);
        // The first message reports that the simulator exe was started after login.
        Assert.EndsWith("\"stage\":\"LOGIN_SUCCESS\",\"command\":\"SIMULATOR_EXE\",\"result\":\"success\"}", Received());
        Assert.StartsWith("{\"userIDX\":7", File.ReadAllText(Data + "/Version/AccountInfo.byte"));
        Assert.True(RunUntil(Launcher.SimulatorStartCheck));
        control.SendControlState();
        // The 1 second script has exited within this wait, so the screen leaves playing and the
        // next message reports the quit.
        Assert.True(RunUntil(() => !Playing));
        Assert.False(Launcher.SimulatorStartCheck());
        Assert.Contains("\"status\":\"SIMULATORQUITSUCCES\"", Received());
        // A build folder that isn't installed sets the result to No_simulator_installed, and
        // nothing runs.
        Launcher.LocalProjectStart("Simulator_2.0.0_Window");
        Assert.Equal("No_simulator_installed", control.m_state.result);
        Assert.False(Launcher.SimulatorStartCheck());
    }

    [Fact]
    public void AccountFileIsV2EncryptedFromAugust2022BuildsAndOnlyOnline()
    {
        Scene();
        string v1 = Data + "/Version/AccountInfo.byte", v2 = Data + "/Version/V2AccountInfo.byte";
        // Offline, starting the V2 build writes no V2 account file.
        Launcher.LocalProjectStart(Install(V2));
        Assert.False(File.Exists(v2));

        SetOnline(true);
        Launcher.LocalProjectStart(Install("Simulator_1.a.220731_Window"));
        Assert.True(File.Exists(v1) && !File.Exists(v2));
        File.Delete(v1);
        // With V1 deleted, starting the V2 build online writes the encrypted file, which decrypts
        // back to the account JSON.
        Launcher.LocalProjectStart(V2);
        Assert.StartsWith("{\"userIDX\":7", CommonFunc.DecryptString(File.ReadAllText(v2), "ENCRYPTION_KEY"));
    }

    [Fact]
    public void StartWithoutAKeyShowsTheServersRefusal()
    {
        var build = Scene(Key);
        Install(Build);
        using var server = StartWebServer();
        Web.serverRoot = WebNetworkManager.ServerRoot.CustomServer;
        // The listener's prefix becomes the custom server URL; with no key present the server
        // refuses the licence, and the playing state ends.
        Web.m_strCustomServerURL = server.Prefixes.First();

        Launcher.ProjectStart(build);
        Assert.True(Playing);
        Assert.True(RunUntil(() => !Playing));
        Assert.Equal("Receive Error : LICENSE_DENIED", Notice);
    }

    [Fact]
    public void QuittingEndsTheSimulatorAndStartedProcesses()
    {
        Scene();
        Launcher.LocalProjectStart(Install(Build, "#!/bin/sh\nexec sleep 30\n"));
        Launcher.ProcessStart("sleep", "30");
        Launcher.ShellExe(Put(Root + "/shell.sh", $"echo ran > {Root}/shell.out"));
        Assert.True(RunUntil(() => Launcher.SimulatorStartCheck() && File.Exists(Root + "/shell.out")));
        // processList is private and read by reflection; its first entry is checked to be still
        // running before the quit.
        var started = (List<Process>)typeof(LauncherManager).GetField("processList", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Launcher);
        Assert.False(started[0].HasExited);

        // Quit must end the tracked processes and the 30 second simulator long before they would
        // exit by themselves.
        Application.Quit();
        Assert.True(started[0].WaitForExit(5000));
        // SpinWait runs no engine frames, so the process check must turn false without any further
        // update.
        Assert.True(SpinWait.SpinUntil(() => !Launcher.SimulatorStartCheck(), 5000));
    }

    [Fact]
    public void DeleteRemovesBuildsBundlesAndOnlineUnlistedBuilds()
    {
        var build = Scene(Key);
        // Three builds are installed, then 2.0.0 is deleted by its version string.
        foreach (string v in new[] { "1.0.0", "0.9.0", "2.0.0" }) Install($"Simulator_{v}_Window");
        Directory.CreateDirectory(Data + "/Bundle/1.0.0");
        Launcher.DeleteSimulator("2.0.0");
        // Offline, the old-version cleanup leaves 1.0.0 and 0.9.0 in place.
        Launcher.DeleteSimulatorOldVersion();
        Assert.Equal(2, Launcher.GetInstallVersion().Count);

        SetOnline(true);
        // Online, installed builds missing from the bucket listing are removed, and only 1.0.0 is
        // listed.
        Launcher.DeleteSimulatorOldVersion();
        Assert.Equal(new[] { "1.0.0" }, Launcher.GetInstallVersion());
        Launcher.DeleteSimulator(build);
        // DeleteBundle removes the Bundle folder named by that build's version.
        Launcher.DeleteBundle(build);
        Assert.Empty(Launcher.GetInstallVersion());
        Assert.False(Directory.Exists(Data + "/Bundle/1.0.0"));
    }

    [Fact]
    public void WaitSelectSelectsOnceTheLauncherStarted()
    {
        var build = Scene(Key, Key.Replace("1.0.0", "1.1.0"));
        // While the launcher isn't started, WaitSelect waits, and a frame selects nothing.
        Launcher.lAUNCHER_STATE_TYPE = LAUNCHER_STATE_TYPE.BUNDLE_CHECKING;
        Launcher.WaitSelect(build);
        EngineHost.Frame();
        Assert.Null(Launcher.m_SelectInstallVersion);

        Launcher.lAUNCHER_STATE_TYPE = LAUNCHER_STATE_TYPE.LAUNCHER_START;
        // Once the state is LAUNCHER_START, the next frame applies the waiting selection.
        EngineHost.Frame();
        Assert.Same(build, Launcher.m_SelectInstallVersion);
        // A null build with a version string selects the listed build of that version.
        Launcher.WaitSelect(null, "1.1.0");
        Assert.Same(S3.m_ListReleaseVersions[1], Launcher.m_SelectInstallVersion);
        Assert.Contains("1.1.0 selected", Screen.m_txtList.text);
        // After a fresh listing, refreshing the screen keeps the selected version in its text.
        S3.GetObjects();
        Assert.True(RunUntil(() => S3.m_ListReleaseVersions.Count == 2));
        Screen.Refresh();
        Assert.Contains("1.1.0 selected", Screen.m_txtList.text);
    }

    [Fact]
    public void AccountFileReadsBackToTheSameUserAndOptionStates()
    {
        using var server = StartWebServer();
        Scene();
        Launcher.WaitLogin("alice", "pw-a");
        Assert.True(RunUntil(() => NetworkManager.Instance.userInfo.userID == "alice"));
        SetOnline(true);
        // Starting the V2 build online saves alice's account as the encrypted file.
        Launcher.LocalProjectStart(Install(V2));

        Application.Quit();
        // The restarted engine is offline and reads only the saved file, so the user can only come
        // from it.
        EngineHost.Reset();
        SetOnline(false);
        StartScene();
        Assert.True(RunUntil(() => Started));
        Launcher.KeylokUsbDataRead();
        Func<OPTION_CATEGORY, Option> first = c => Launcher.m_userOptionListData.DicCategortyOption[c].ListCategortyOption[0];
        Assert.Equal("alice", NetworkManager.Instance.userInfo.userID);
        // The first Map option reads 1 and the first EgoVehicle option reads 0, matching alice's
        // options.
        Assert.Equal((1, 0), (first(OPTION_CATEGORY.Map).OptionValue, first(OPTION_CATEGORY.EgoVehicle).OptionValue));
    }
}
