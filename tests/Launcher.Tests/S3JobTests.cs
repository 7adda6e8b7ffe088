/*
 * Exercises the S3 loader's listing jobs and the launcher downloads built on them, with buckets
 * kept as folders under Root. Listings complete over later frames, so each test starts a job and
 * then drives frames with RunUntil until the target list fills; keys are compared in order. Covers
 * the map viewer and map data lists and download, scenario runner builds and version matching, the
 * runner download with its progress dialog, and scenario upload and listing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Amazon.S3.Model;
using UnityEngine;
using Xunit;

// Map data, scenario runner, scenario list and upload.
public class S3JobTests : LauncherTest
{
    string OneBuild => Root + "/buckets/onebuild/";
    string Runner => Root + "/buckets/runner/";
    /// <summary>
    /// Turns a listing into its keys so whole lists can be compared in order.
    /// </summary>
    static List<string> Keys(List<S3Object> list) => list.ConvertAll(x => x.Key);

    [Fact]
    public void MapDataOfOwnedMapsIsListedDownloadedAndUnzipped()
    {
        // Two map options, city and town, both off by default; only city is switched on below.
        Put(Data + "/Version/optionList.byte", "option_id,option_name,option_category,default_value\n1001,city,1,0\n1002,town,1,0\n");
        const string v = "mgeo_mscenario_editor/mgeo_viewer/";
        // One viewer build for each platform; only the win build is expected in the listing.
        Put(OneBuild + v + "Release/MgeoViewer_win_1.0.zip", "");
        Put(OneBuild + v + "Release/MgeoViewer_linux_1.0.zip", "");
        Put(OneBuild + v + "Release/MgeoViewer_darwin_1.0.zip", "");
        const string d = v + "mgeodata/Release/1.0/";
        foreach (var map in new[] { "city", "town" })
        {
            PutZip(OneBuild + d + map + ".zip", map + ".mgeo", map);
            // Each map zip goes both into the bucket, where it is listed, and into the asset host
            // folder, which the download reads.
            PutZip(Assets + "/" + d + map + ".zip", map + ".mgeo", map);
        }
        // A file that isn't a zip, sitting next to the maps, must stay out of the data list.
        Put(OneBuild + d + "readme.txt", "");
        StartScene();
        Assert.True(RunUntil(() => Launcher.lAUNCHER_STATE_TYPE == LAUNCHER_STATE_TYPE.LAUNCHER_START));
        Launcher.SetOption(1001, 1);

        S3.GetMgeoList();
        S3.GetMgeoDataList("1.0");
        Assert.True(RunUntil(() => S3.m_ListMgeoViewerList.Count > 0 && S3.m_ListMgeoDataList.Count > 0));
        Assert.Equal(new[] { v + "Release/MgeoViewer_win_1.0.zip" }, Keys(S3.m_ListMgeoViewerList));
        // The data list holds both maps, not only the owned one.
        Assert.Equal(new[] { d + "city.zip", d + "town.zip" }, Keys(S3.m_ListMgeoDataList));

        Launcher.co_MgeoDatadown("1.0");
        string dir = Data + "/MgeoViewer/MgeoData/1.0/";
        // The download unpacks into a folder named by the data version, so city.zip yields
        // city.mgeo there; no town.zip may be left in that folder.
        Assert.True(RunUntil(() => File.Exists(dir + "city.mgeo")));
        Assert.Equal("city", File.ReadAllText(dir + "city.mgeo"));
        Assert.False(File.Exists(dir + "town.zip"));
    }

    [Fact]
    public void RunnerBuildsAreListedAndMatchedToServerVersions()
    {
        const string w = "scenario_runner/release/windows/";
        // Only the zip builds are expected: the .sha256 file and notes.txt are left out, and the
        // develop folder isn't part of the release listing.
        foreach (var name in new[] { "ScenarioRunner_1.0.0.zip", "ScenarioRunner_1.1.0-rc1.zip", "ScenarioRunner_1.1.0.zip", "ScenarioRunner_1.1.0.zip.sha256", "notes.txt" })
            Put(Runner + w + name, "");
        Put(Runner + "scenario_runner/develop/windows/ScenarioRunner_2.0.0.zip", "");
        StartScene();

        S3.GetScenarioRunnerList();
        Assert.True(RunUntil(() => S3.m_ListScenarioRunner.Count > 0));
        // A second listing after a new build appears checks that the list is rebuilt rather than
        // appended, giving four keys with no duplicates.
        Put(Runner + w + "ScenarioRunner_1.2.0.zip", "");
        S3.GetScenarioRunnerList();
        Assert.True(RunUntil(() => S3.m_ListScenarioRunner.Exists(x => x.Key.EndsWith("1.2.0.zip"))));
        Assert.Equal(new[] { "1.0.0.zip", "1.1.0-rc1.zip", "1.1.0.zip", "1.2.0.zip" }.Select(x => w + "ScenarioRunner_" + x), Keys(S3.m_ListScenarioRunner));

        // Versions match exactly: 1.1.0 matches but 1.1.0-rc1 doesn't, and 2.0.0 exists only under
        // develop, so it isn't found.
        S3.FindVersion(new List<string> { "1.1.0", "2.0.0" });
        Assert.Equal(new[] { w + "ScenarioRunner_1.1.0.zip" }, Keys(S3.m_CheckVersionScenarioRunner));
    }

    [Fact]
    public void RunnerDownloadUnzipsEachFileThenRefreshesAndCloses()
    {
        const string w = "scenario_runner/release/windows/";
        // Runner zips are served from the runner host folder; a.zip keeps its file in a subfolder
        // to check that entry paths are kept on unzip.
        PutZip(Root + "/runner/" + w + "a.zip", "bin/a.exe", "A");
        PutZip(Root + "/runner/" + w + "b.zip", "b.txt", "B");
        StartScene();
        var sim = (UISimulator)MainUIManager.instance.UIOpen(UI_TYPE.SIMULATOR);
        // Marks the simulator list so the test can see it cleared when the download finishes.
        sim.m_txtList.text = "stale";

        Launcher.DownScenarioRunner(new List<S3Object> { new S3Object { Key = w + "a.zip" }, new S3Object { Key = w + "b.zip" } });
        Assert.True(Directory.Exists(Data + "/ScenarioRunner"));
        Assert.True(MainUIManager.instance.UIOpenChecked(UI_TYPE.ASSETBUNDLEDOWN));
        var dlg = UnityEngine.Object.FindObjectOfType<UIAssetBundleDownload>();
        // The counter starts at the first file, so right after the call it reads 1 of 2.
        Assert.Equal("1 / 2", dlg.m_txCount.text);

        Assert.True(RunUntil(() => !MainUIManager.instance.UIOpenChecked(UI_TYPE.ASSETBUNDLEDOWN)));
        Assert.Equal("A", File.ReadAllText(Data + "/ScenarioRunner/bin/a.exe"));
        Assert.Equal("B", File.ReadAllText(Data + "/ScenarioRunner/b.txt"));
        Assert.Equal("2 / 2", dlg.m_txCount.text);
        Assert.Equal("100%", dlg.m_txProgress.text);
        Assert.Equal("", sim.m_txtList.text);
    }

    [Fact]
    public void DownloadDialogRefusesAnyOtherParam()
    {
        StartScene();
        // UIOpen casts the param to the download dialog's own param type, so a plain Dialog.Param
        // throws.
        Assert.Throws<InvalidCastException>(() => MainUIManager.instance.UIOpen(UI_TYPE.ASSETBUNDLEDOWN, new Dialog.Param()));
    }

    [Fact]
    public void UploadedScenarioIsStoredAndListed()
    {
        // Only keys under SOLVOTIXDefault/ are expected in the scenario list; the Other folder is
        // left out.
        Put(OneBuild + "SOLVOTIXDefault/a.json", "a");
        Put(OneBuild + "Other/x.json", "x");
        string local = Put(Root + "/new.json", "new");
        StartScene();

        using (var stream = new FileStream(local, FileMode.Open))
        {
            S3.UPLoadScenario("SOLVOTIXDefault/new.json", stream);
            // The upload finishes over later frames, so the wait requires both the file and all 3
            // bytes before the stream is closed.
            Assert.True(RunUntil(() => File.Exists(OneBuild + "SOLVOTIXDefault/new.json") && new FileInfo(OneBuild + "SOLVOTIXDefault/new.json").Length == 3));
        }
        Assert.Equal("new", File.ReadAllText(OneBuild + "SOLVOTIXDefault/new.json"));

        S3.GetScenarioObjects();
        Assert.True(RunUntil(() => S3.m_ListScenarioList.Count > 0));
        Assert.Equal(new[] { "SOLVOTIXDefault/a.json", "SOLVOTIXDefault/new.json" }, Keys(S3.m_ListScenarioList));
    }
}
