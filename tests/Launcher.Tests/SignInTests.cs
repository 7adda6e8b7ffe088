/*
 * Checks the three ways the launcher signs a user in: ID and password against the local web
 * server, the USB key with its saved account files, and the local licence server. A successful
 * sign-in closes the main screen, opens the simulator screen and applies the user's option states
 * to the launcher's option list. The helpers read an option's value by id through its category and
 * wait for a given screen to open.
 */
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

// Sign-in with ID and password, the USB licence key and the local licence server.
public class SignInTests : LauncherTest
{
    UIMain Main => Object.FindObjectOfType<UIMain>();
    /// <summary>
    /// Looks up the category of the id, then finds the option with that id in that category's list.
    /// </summary>
    int OptionValue(long id) => Launcher.m_userOptionListData.DicCategortyOption[Option.GetCategory(id)].ListCategortyOption.Find(x => x.option_id == id).OptionValue;
    bool Opened(UI_TYPE type) => RunUntil(() => MainUIManager.instance.UIOpenChecked(type));

    void StartSignedOut()
    {
        Put(Data + "/Version/optionList.byte", StartTests.OptionList);
        StartScene();
        Assert.True(RunUntil(() => Launcher.lAUNCHER_STATE_TYPE == LAUNCHER_STATE_TYPE.LAUNCHER_START));
    }

    [Fact]
    public void IdAndPasswordSignInAppliesTheUsersOptions()
    {
        using var server = StartWebServer();
        // Each pass restarts the engine and scene so the next user starts signed out; alice owns
        // 1001 and bob owns 2001, and each must leave the other's option at 0.
        foreach (var (id, pw, owned, other) in new[] { ("alice", "pw-a", 1001, 2001), ("bob", "pw-b", 2001, 1001) })
        {
            Application.Quit();
            EngineHost.Reset();
            StartSignedOut();
            Field<SolvotixUIInputField>(Main, "m_inputFieldID").text = id;
            Field<SolvotixUIInputField>(Main, "m_inputFieldPW").text = pw;
            // Return on the main screen submits the ID and password typed into the two fields.
            Input.PressKey(KeyCode.Return);

            Assert.True(Opened(UI_TYPE.SIMULATOR));
            Assert.False(MainUIManager.instance.UIOpenChecked(UI_TYPE.MAIN));
            Assert.Equal(id, NetworkManager.Instance.userInfo.userID);
            Assert.Equal((1, 0), (OptionValue(owned), OptionValue(other)));
        }
    }

    [Fact]
    public void RefreshListReadsTheListsAgainAndFindsTheUsersRunnerVersions()
    {
        using var server = StartWebServer();
        Put(Root + "/buckets/runner/scenario_runner/develop/windows/ScenarioRunner_1.0.0.zip", "zip");
        Put(Root + "/buckets/onebuild/Asset/Simulator/Debug/Simulator_1.0.0_Window.zip", "zip");
        StartSignedOut();
        Launcher.WaitLogin("alice", "pw-a");
        Assert.True(Opened(UI_TYPE.SIMULATOR));

        Launcher.RefreshList();
        // The second call comes while the first refresh is still running and is turned away with a
        // notice.
        Launcher.RefreshList();
        Assert.Equal("Is being on Updated. Try later.", Notice);
        Assert.True(RunUntil(() => S3.m_CheckVersionScenarioRunner.Count == 1));
        // The list begins with 1.0.0, the runner version that alice has on the server and that the
        // runner bucket holds.
        Assert.StartsWith("1.0.0", Object.FindObjectOfType<UISimulator>().m_txtList.text);
    }

    [Fact]
    public void UsbModeWithoutAKeyWarnsThenQuitsAndReleases()
    {
        LocalServer.PollMilliseconds = 10;
        StartScene();
        Main.SetParam(new UIMain.MainParam(LOGIN_STATETYPE.LOGIN_USB));
        Assert.True(Field<GameObject>(Main, "m_goUSBPage").activeSelf && !Field<GameObject>(Main, "m_goLoginPage").activeSelf);
        // With the state at LOGIN_IDCHECK, opening the USB page leaves the login state as it is.
        Launcher.LOGIN_STATE = LOGIN_STATETYPE.LOGIN_IDCHECK;
        Main.SetParam(new UIMain.MainParam(LOGIN_STATETYPE.LOGIN_USB));
        Assert.Equal(LOGIN_STATETYPE.LOGIN_IDCHECK, Launcher.LOGIN_STATE);
        Launcher.LOGIN_STATE = LOGIN_STATETYPE.LOGIN_USB;

        Assert.True(Opened(UI_TYPE.WARNINGKEYLOK));
        // By the time the warning is open, the key driver has counted more than 100 failed reads.
        Assert.True(Launcher.m_keylokDriverWrapper.GetFalseCount() > 100);
        var warning = Object.FindObjectOfType<DlgWarningKeyLock>();
        // The warning shows a time of 15, and the test allows up to 30 seconds for the quit that
        // follows.
        Assert.Equal(("License Not Detected", "15"), (warning.m_txtTitle.text, warning.m_txtTime.text));
        Assert.True(RunUntil(() => EngineHost.Quitting, 30));

        // The local server's failure count stays the same for 100 ms after the quit, showing that
        // its polling has stopped.
        int count = Launcher.m_localServer.m_falseCount;
        System.Threading.Thread.Sleep(100);
        Assert.Equal(count, Launcher.m_localServer.m_falseCount);
    }

    [Fact]
    public void AccountFileOfAnEarlierStartSignsInBehindTheKey()
    {
        StartSignedOut();
        // Without an account file, reading the key data only leaves this notice.
        Launcher.KeylokUsbDataRead();
        Assert.Equal("After initial login, you need a simulator and data to run.", Notice);

        string account = "{\"userIDX\":7,\"userID\":\"alice\",\"expireTime\":1}/{}/{\"ListCategortyOption\":[{\"option_id\":2001,\"State\":1}]}";
        // The account text has three parts split by '/': the user, an empty object and the option
        // states.
        Put(Data + "/Version/AccountInfo.byte", account.Replace("alice", "bob"));
        Launcher.KeylokUsbDataRead();
        Assert.Equal("bob", NetworkManager.Instance.userInfo.userID);
        // A V2 file, encrypted with the same key string, takes precedence over the V1 file, so the
        // user changes from bob to alice.
        Put(Data + "/Version/V2AccountInfo.byte", CommonFunc.EncryptString(account, "ENCRYPTION_KEY"));
        Launcher.KeylokUsbDataRead();
        Assert.Equal("alice", NetworkManager.Instance.userInfo.userID);
        Assert.Equal(1, OptionValue(2001));
        Assert.True(Opened(UI_TYPE.SIMULATOR) && !MainUIManager.instance.UIOpenChecked(UI_TYPE.MAIN));
    }

    [Fact]
    public void LocalLicenceServerIsRefusedAndItsLicenceIsCheckedBehindIt()
    {
        using var server = StartWebServer();
        LocalServer.PollMilliseconds = 10;
        StartSignedOut();
        Main.SetParam(new UIMain.MainParam(LOGIN_STATETYPE.LOGIN_LOCALSERVER));
        Assert.True(Opened(UI_TYPE.WARNINGKEYLOK));
        // No local licence server answers, so the check flag stays false and the warning opens.
        Assert.False(Launcher.m_localServer.m_CheckLocalServer);
        // Polling is stopped before the private Receive handler is called directly with licence
        // JSON.
        Launcher.m_localServer.OnDisable();

        var receive = typeof(LocalServer).GetMethod("Receive", BindingFlags.NonPublic | BindingFlags.Instance);
        // Calls the private handler with a licence for alice that owns option 1001, with the
        // expiry passed in.
        void Licence(long expire) => receive.Invoke(Launcher.m_localServer, new object[] { "{\"userId\":\"alice\",\"password\":\"pw-a\",\"expireTime\":" + expire + ",\"optionList\":[{\"optionId\":1001,\"status\":1}]}" });
        // An expiry of 1 is refused as expired, and the simulator screen stays closed.
        Licence(1);
        Launcher.ReadLocalServerInfo(false);
        Assert.Equal("Receive Error : SUBSCRIBE_EXPIRE", Notice);
        Assert.False(MainUIManager.instance.UIOpenChecked(UI_TYPE.SIMULATOR));

        Licence(4102444800);
        Launcher.ReadLocalServerInfo(false);
        Assert.True(MainUIManager.instance.UIOpenChecked(UI_TYPE.SIMULATOR) && !MainUIManager.instance.UIOpenChecked(UI_TYPE.MAIN));
        Assert.Equal(1, OptionValue(1001));

        // Passing true leads on to a sign-in against the web server; userIDX 7 comes from alice's
        // entry in its user list.
        Launcher.ReadLocalServerInfo(true);
        Assert.True(RunUntil(() => NetworkManager.Instance.userInfo.userIDX == 7));
    }
}
