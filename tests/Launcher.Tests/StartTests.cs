/*
 * Runs xunit tests that set up files under Data or Root, call StartScene, wait on conditions with
 * RunUntil and read private UI fields through Field. The first two tests cover the offline start
 * and the platform-dependent layout. The third drives the sign-in dialog against a local web
 * server and checks the Notice text.
 */
using System.IO;
using UnityEngine;
using Xunit;

// The start, offline, and the sign-in dialog.
public class StartTests : LauncherTest
{
    /// <summary>
    /// CSV with a header and three rows: category 1 holds one option and category 2 holds two,
    /// which the first test reads back as Map and EgoVehicle.
    /// </summary>
    public const string OptionList = "option_id,option_name,option_category,default_value\n1001,city,1,0\n2001,sedan,2,0\n2002,bus,2,3\n";

    [Fact]
    public void OfflineStartReadsTheSavedOptionListAndOpensSignIn()
    {
        Put(Data + "/Version/optionList.byte", OptionList);
        // This updater folder must be gone after the start. The second test presets UpdaterDelete
        // and expects the same folder to survive.
        Directory.CreateDirectory(Data + "/LauncherUpdater");
        StartScene();

        Assert.True(RunUntil(() => Launcher.lAUNCHER_STATE_TYPE == LAUNCHER_STATE_TYPE.LAUNCHER_START));
        var options = Launcher.m_userOptionListData.DicCategortyOption;
        Assert.Equal("city", options[OPTION_CATEGORY.Map].ListCategortyOption[0].option_name);
        Assert.Equal(2, options[OPTION_CATEGORY.EgoVehicle].ListCategortyOption.Count);
        Assert.True(MainUIManager.instance.UIOpenChecked(UI_TYPE.MAIN));
        // Without a platform file, the window is 1280 by 720 and the view is Expansion.
        Assert.Equal((1280, 720), (Screen.width, Screen.height));
        Assert.Equal(UI_VIEW.Expansion, MainUIManager.instance.uI_VIEW);
        var main = Object.FindObjectOfType<UIMain>();
        Assert.True(Field<GameObject>(main, "m_SignBG").activeSelf);
        Assert.False(Field<UnityEngine.UI.Image>(main, "m_TitleimgLogo").gameObject.activeSelf);
        Assert.True(Directory.Exists(Data + "/Project"));
        Assert.False(Directory.Exists(Data + "/LauncherUpdater"));
        Assert.False(Launcher.m_goDebugConsole.activeSelf);
        Assert.Contains("\"Login\":false", File.ReadAllText(Data + "/AutoLogin/autologin.json"));
    }

    [Fact]
    public void PlatformNameGivesTheSmallLayoutAndTheUpdaterFolderIsDeletedOnTheFirstStartOnly()
    {
        Resources.folder = Root + "/res";
        Put(Root + "/res/platform.txt", "kiosk\n");
        // Presetting this flag makes this start count as a later one, so the updater folder must
        // not be deleted.
        PlayerPrefs.SetInt("UpdaterDelete", 1);
        Directory.CreateDirectory(Data + "/LauncherUpdater");
        StartScene();

        Assert.Equal("kiosk", Launcher.PlatformName);
        Assert.Equal((640, 800), (Screen.width, Screen.height));
        Assert.Equal(UI_VIEW.Reduction, MainUIManager.instance.uI_VIEW);
        var main = Object.FindObjectOfType<UIMain>();
        Assert.True(Field<UnityEngine.UI.Image>(main, "m_TitleimgLogo").gameObject.activeSelf);
        Assert.False(Field<UnityEngine.UI.Image>(main, "m_imgLogo").gameObject.activeSelf);
        Assert.True(Directory.Exists(Data + "/LauncherUpdater"));
    }

    [Fact]
    public void SignInDialogSwitchesPagesAndReturnNeedsBothFields()
    {
        using var server = StartWebServer();
        StartScene();
        var main = Object.FindObjectOfType<UIMain>();
        GameObject signIn = Field<GameObject>(main, "m_goLoginSignInPage"), signUp = Field<GameObject>(main, "m_goLoginSignUpPage");

        Field<SolvotixUIButton>(main, "m_btnLoginSignUp").onClick.Invoke();
        Assert.True(signUp.activeSelf && !signIn.activeSelf);
        main.Refresh();
        Assert.True(signIn.activeSelf && !signUp.activeSelf);

        Field<SolvotixUIInputField>(main, "m_inputFieldID").text = "alice";
        Input.PressKey(KeyCode.Return);
        // The condition never holds, so this only waits out the 0.3 limit, giving a wrongly sent
        // request time to post a notice. An empty Notice shows that Return without a password
        // sends nothing.
        RunUntil(() => false, 0.3);
        Assert.Equal("", Notice);
        Field<SolvotixUIInputField>(main, "m_inputFieldPW").text = "wrong";
        Input.PressKey(KeyCode.Return);
        // With both fields filled, Return submits, the server's rejection comes back as this
        // notice, and the main UI stays open.
        Assert.True(RunUntil(() => Notice == "Receive Error : INVALID_ID_PW"));
        Assert.True(MainUIManager.instance.UIOpenChecked(UI_TYPE.MAIN));
    }
}
