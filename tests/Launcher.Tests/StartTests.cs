using System.IO;
using UnityEngine;
using Xunit;

// Issue 2: the start, offline.
public class StartTests : LauncherTest
{
    const string OptionList = "option_id,option_name,option_category,default_value\n1001,city,1,0\n2001,sedan,2,0\n2002,bus,2,3\n";

    [Fact]
    public void OfflineStartReadsTheSavedOptionListAndOpensSignIn()
    {
        Put(Data + "/Version/optionList.byte", OptionList);
        Directory.CreateDirectory(Data + "/LauncherUpdater");
        StartScene();

        Assert.True(RunUntil(() => Launcher.lAUNCHER_STATE_TYPE == LAUNCHER_STATE_TYPE.LAUNCHER_START));
        var options = Launcher.m_userOptionListData.DicCategortyOption;
        Assert.Equal("city", options[OPTION_CATEGORY.Map].ListCategortyOption[0].option_name);
        Assert.Equal(2, options[OPTION_CATEGORY.EgoVehicle].ListCategortyOption.Count);
        Assert.True(MainUIManager.instance.UIOpenChecked(UI_TYPE.MAIN));
        Assert.Equal(1280, Screen.width);
        Assert.Equal(UI_VIEW.Expansion, MainUIManager.instance.uI_VIEW);
        Assert.True(Directory.Exists(Data + "/Project"));
        Assert.False(Directory.Exists(Data + "/LauncherUpdater"));
        Assert.False(Launcher.m_goDebugConsole.activeSelf);
        Assert.Contains("\"Login\":false", File.ReadAllText(Data + "/AutoLogin/autologin.json"));
    }
}
