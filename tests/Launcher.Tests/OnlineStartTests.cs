/*
 * Covers the launcher's start when the internet check reports online. Each test writes version and
 * option files into the asset host folder and build keys into the onebuild bucket, starts the
 * scene and waits on the launcher state. When the launcher version in version.txt equals
 * Application.version, the start reaches LAUNCHER_START and lists builds; otherwise it downloads
 * and runs the updater, then quits. Other tests cover sign-in from the saved auto-login file, the
 * runner patch flag, a failed version download and the S3 key filters.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

// The online start (version check, self-update, option list, S3 listings, auto sign-in).
public class OnlineStartTests : LauncherTest
{
    /// <summary>
    /// Bucket prefix under Root where simulator builds sit, split into stage folders such as
    /// Release and Debug.
    /// </summary>
    const string Builds = "/buckets/onebuild/Asset/Simulator/";

    void Online(string launcherVersion)
    {
        SetOnline(true);
        // version.txt holds key:value lines, and the launcher line decides whether the self-update
        // runs.
        Put(Assets + "/Common/Release/version.txt", "launcher:" + launcherVersion + "\ndata:1\n");
        Put(Assets + "/Common/Release/optionList.csv", StartTests.OptionList);
        // Of these four keys the first test expects only the Release Windows build without a
        // platform suffix to be listed.
        foreach (var key in new[] { "Release/Simulator_1.0.0_Window.zip", "Release/Simulator_1.1.0_Window_kiosk.zip", "Release/Simulator_1.0.0_Linux.zip", "Debug/Simulator_0.9.0_Window.zip" })
            Put(Root + Builds + key, "zip");
    }

    bool Reaches(LAUNCHER_STATE_TYPE state) => RunUntil(() => Launcher.lAUNCHER_STATE_TYPE == state);

    [Fact]
    public void UpToDateStartListsBuildsAndDownloadsTheOptionList()
    {
        // Matching the running application's version means no self-update is needed.
        Online(Application.version);
        StartScene();

        Assert.True(Reaches(LAUNCHER_STATE_TYPE.LAUNCHER_START));
        Assert.True(File.Exists(Data + "/Version/version.txt") && Directory.Exists(Data + "/Bundle"));
        Assert.Equal("Asset/Simulator/Release/Simulator_1.0.0_Window.zip", Assert.Single(S3.m_ListReleaseVersions).Key);
        // NotAutoPatch.txt didn't exist before the start, so the launcher wrote it with False.
        Assert.Equal("False", File.ReadAllText(Data + "/Version/NotAutoPatch.txt"));
        Assert.False(Launcher.GetRunnerPatchState());
        Assert.Equal(StartTests.OptionList, File.ReadAllText(Data + "/Version/optionList.byte"));
        Assert.Equal(2, Launcher.m_userOptionListData.DicCategortyOption[OPTION_CATEGORY.EgoVehicle].ListCategortyOption.Count);
        Assert.False(MainUIManager.instance.UIOpenChecked(UI_TYPE.NEWLAUNCHERDOWN));
    }

    [Fact]
    public void OutOfDateStartDownloadsAndStartsTheUpdaterThenQuits()
    {
        Online("9.9.9");
        string marker = Root + "/updated";
        // The updater is a shell script named .exe that touches the marker when run, which proves
        // the launcher really started it.
        PutZip(Assets + "/Asset/LauncherUpdater/Release/LauncherUpdater_Win.zip", "LauncherUpdater.exe", "#!/bin/sh\ntouch " + marker + "\n");
        StartScene();

        // The launcher quits once it has started the updater, so the test waits on Quitting before
        // checking the rest.
        Assert.True(RunUntil(() => EngineHost.Quitting));
        Assert.True(MainUIManager.instance.UIOpenChecked(UI_TYPE.NEWLAUNCHERDOWN));
        Assert.True(File.Exists(Data + "/LauncherUpdater.zip"));
        Assert.True(RunUntil(() => File.Exists(marker)));
    }

    [Fact]
    public void UpdaterFolderWithoutExeIsDeletedAndNotAutoPatchSkipsTheUpdate()
    {
        Online("9.9.9");
        // This PlayerPrefs flag together with a LauncherUpdater folder holding no exe makes the
        // start delete that folder.
        PlayerPrefs.SetInt("UpdaterDelete", 1);
        Directory.CreateDirectory(Data + "/LauncherUpdater");
        StartScene();
        Assert.True(Reaches(LAUNCHER_STATE_TYPE.LAUNCHER_UPDATEPATCH));
        Assert.False(Directory.Exists(Data + "/LauncherUpdater"));

        Put(Data + "/Version/NotAutoPatch.txt", "True");
        // Setting the state back to VERSION_CONFIRM makes the launcher run the version check
        // again, now with NotAutoPatch set, so it skips the update and starts.
        Launcher.lAUNCHER_STATE_TYPE = LAUNCHER_STATE_TYPE.VERSION_CONFIRM;
        Assert.True(Reaches(LAUNCHER_STATE_TYPE.LAUNCHER_START));
    }

    [Fact]
    public void AutoLoginSignsInWithTheSavedIdAndPassword()
    {
        using var server = StartWebServer();
        Put(Data + "/Version/optionList.byte", StartTests.OptionList);
        // The saved login for bob is overwritten by AutoLoginSave, and the automatic sign-in that
        // follows uses alice.
        Put(Data + "/AutoLogin/autologin.json", "{\"Login\":true,\"ID\":\"bob\",\"PW\":\"x\"}");
        StartScene();
        Launcher.AutoLoginSave("alice", "pw-a");
        Assert.Contains("\"Login\":true,\"ID\":\"alice\",\"PW\":\"pw-a\"", File.ReadAllText(Data + "/AutoLogin/autologin.json"));

        Assert.True(RunUntil(() => MainUIManager.instance.UIOpenChecked(UI_TYPE.SIMULATOR)));
        Assert.Equal("alice", NetworkManager.Instance.userInfo.userID);
    }

    [Fact]
    public void RunnerPatchStateIsReadFromItsFile()
    {
        Put(Data + "/Version/NotRunnerPatch.txt", "True");
        StartScene();
        Assert.True(Launcher.GetRunnerPatchState());
    }

    [Fact]
    public void FailedVersionDownloadIsLoggedAndTheStartGoesOnAsOffline()
    {
        // Online, but no asset files are written, so the version download fails; the locally
        // stored option list lets the start still finish.
        SetOnline(true);
        Put(Data + "/Version/optionList.byte", StartTests.OptionList);
        var log = new StringWriter();
        // Console output is captured to read the logged download error and is then sent back to
        // standard output.
        Console.SetOut(log);
        StartScene();
        bool started = Reaches(LAUNCHER_STATE_TYPE.LAUNCHER_START);
        Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });

        Assert.Contains("Cannot connect to destination host", log.ToString());
        Assert.True(started);
    }

    [Fact]
    public void S3FiltersFollowThePlatformNameAndTheServerRoot()
    {
        Online(Application.version);
        StartScene();
        Launcher.PlatformName = "kiosk";
        S3.GetObjects();
        Assert.True(RunUntil(() => S3.m_ListReleaseVersions.Count > 0));
        Assert.EndsWith("Simulator_1.1.0_Window_kiosk.zip", Assert.Single(S3.m_ListReleaseVersions).Key);

        // No frames run between cases, so GetDefinepath follows serverRoot as soon as it is set:
        // Debug for DevServer and CustomServer, Release for ServiceServer, Stage for BetaServer.
        foreach (var (root, stage) in new[] { ("DevServer", "Debug"), ("CustomServer", "Debug"), ("ServiceServer", "Release"), ("BetaServer", "Stage") })
        {
            Web.serverRoot = Enum.Parse<WebNetworkManager.ServerRoot>(root);
            Assert.Equal(stage, S3.GetDefinepath());
        }
    }
}
