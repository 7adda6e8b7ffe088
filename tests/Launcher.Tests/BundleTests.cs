/*
 * Checks how the launcher lists bundles in a bucket folder, downloads the client-data tables and
 * the owned bundles into Data/Bundle, and shows progress in the download dialog. Every test runs
 * the launcher through engine frames. Start writes the option table, starts the scene, waits for
 * LAUNCHER_START and goes online. Bucket then fills the bucket with the ten tables, a manifest and
 * the named bundles. Check lists version 1.0, starts the client-data coroutine and records the
 * launcher state on each frame. Files reads what was stored so the tests can compare it with the
 * options owned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using AssetBundles;
using UnityEngine;
using Xunit;
using S = LAUNCHER_STATE_TYPE;

// Bundle list, client data, version check, download dialog.
public class BundleTests : LauncherTest
{
    /// <summary>
    /// Version 1.0 folder for the win platform; every bundle the tests place goes under it.
    /// </summary>
    const string V = "Asset/Bundle/Release/1.0/win/";
    string B => Root + "/buckets/onebuild/";
    /// <summary>
    /// Each entry is "TableName:rows". Bucket splits it at ':' into the file name and the CSV rows
    /// that follow its header.
    /// </summary>
    static readonly string[] Tables = { "MapData:1001,City\n1002,highway", "EgoVehicleData:2001,sedan", "SurroundVehicleData:3001,truck",
        "PedstrianData:4001,walker", "ObstacleData:5001,cone", "NetworkData:6001,lan", "FunctionData:7001,recorder\n7002,radar",
        "SensorData:8001,lidar", "ScenarioEtcData:9001,town", "MovingObjectData:10001,drone" };
    /// <summary>
    /// Highest CurDownCount seen on the dialog during any Check in the test; it is never reset.
    /// </summary>
    int maxDown;

    void Start()
    {
        // Row 7002 has default_value 3 and every other row has 0. The last test relies on this:
        // radar stays unpicked even when it is owned.
        Put(Data + "/Version/optionList.byte", "option_id,option_name,option_category,default_value\n1001,city,1,0\n1002,highway,1,0\n2001,sedan,2,0\n"
            + "3001,truck,3,0\n4001,walker,4,0\n5001,cone,5,0\n7001,recorder,7,0\n7002,radar,7,3\n10001,drone,10,0\n");
        StartScene();
        RunUntil(() => Launcher.lAUNCHER_STATE_TYPE == S.LAUNCHER_START);
        // Downloads land here, and Files reads it; Directory.GetFiles throws if the folder does
        // not exist.
        Directory.CreateDirectory(Data + "/Bundle");
        SetOnline(true);
    }

    /// <summary>
    /// State 1 marks an option as owned.
    /// </summary>
    void Own(params long[] ids) { foreach (var id in ids) Launcher.SetOption(id, 1); }

    // A bundle in the bucket and in both download stores.
    void Bundle(string name, string text = "b") { foreach (var d in new[] { B, Assets + "/", Root + "/bundles/" }) Put(d + V + name, text); }

    void Bucket(params string[] bundles)
    {
        // For example, "MapData:1001,City\n1002,highway" becomes MapData.cldata, holding
        // "ID,resource\n1001,City\n1002,highway".
        foreach (var t in Tables) Bundle(t.Split(':')[0] + ".cldata", "ID,resource\n" + t.Split(':')[1]);
        // The manifest names only city.scene, and that is what the first online check expects it
        // to report after download.
        Bundle("win.manifest", "AssetBundleManifest:\n  AssetBundleInfos:\n    Info_0:\n      Name: city.scene\n");
        foreach (var b in bundles) Bundle(b);
    }

    (bool, int) List(string version)
    {
        bool? done = null;
        S3.GetBundleList(version, x => done = x);
        RunUntil(() => done != null);
        // Gives the callback's success flag together with the number of keys listed.
        return (done.Value, S3.m_ListBundleList.Count);
    }

    // Lists, downloads the client data, then runs frames until 'until' (default: LAUNCHER_START again).
    List<S> Check(Func<bool> until = null)
    {
        // The list result is ignored; the call only fills the key list that the download step and
        // the check read.
        List("1.0");
        var trail = new List<S>();
        // Read through reflection because CurDownCount is not public.
        var cur = typeof(UIAssetBundleDownload).GetField("CurDownCount", BindingFlags.NonPublic | BindingFlags.Instance);
        // Only keys containing "cldata" go to the table download; bundles are picked later by the
        // launcher's own check.
        Launcher.StartCoroutine(Launcher.co_DownCldata(S3.m_ListBundleList.FindAll(x => x.Key.Contains("cldata"))));
        RunUntil(() =>
        {
            trail.Add(Launcher.lAUNCHER_STATE_TYPE);
            var dlg = UnityEngine.Object.FindObjectOfType<UIAssetBundleDownload>();
            if (dlg != null) maxDown = Math.Max(maxDown, (int)cur.GetValue(dlg));
            // By default, stops once BUNDLE_CHECK has been seen and the state is back at
            // LAUNCHER_START, so a run that has not begun checking does not count as finished.
            return until != null ? until() : trail.Contains(S.BUNDLE_CHECK) && trail.Last() == S.LAUNCHER_START;
        });
        return trail;
    }

    /// <summary>
    /// Every table file ends in "Data.cldata", so this filter keeps only bundles, the manifest and
    /// the version file, sorted so arrays compare in order.
    /// </summary>
    string[] Files() => Directory.GetFiles(Data + "/Bundle").Select(Path.GetFileName).Where(f => !f.Contains("Data.cldata")).OrderBy(f => f).ToArray();

    [Fact]
    public void BundleListReadsEveryPageOrFallsBackOnceToTheUnversionedFolder()
    {
        Start();
        // Puts 1001 keys, so the count matches only if the listing reads every page.
        for (int i = 0; i < 1001; i++) Put(B + V + i, "");
        Assert.Equal((true, 1001), List("1.0"));
        Assert.Equal((false, 0), List("2.0"));
        Put(B + "Asset/Bundle/Release/win/city.scene", "");
        // Version 2.0 still reports failure, yet the single file in the unversioned Release/win
        // folder is listed.
        Assert.Equal((false, 1), List("2.0"));
    }

    [Fact]
    public void ClientDataDownloadsTheMissingTablesAndGetDataAnswersFromThem()
    {
        Start();
        Bucket();
        // A local NetworkData table with row 6002 is placed ahead of the check. The asserts show
        // it is kept rather than replaced by the bucket's row 6001.
        Put(Data + "/Bundle/NetworkData.cldata", "ID,resource\n6002,wan");
        Check(() => Launcher.lAUNCHER_STATE_TYPE == S.BUNDLE_CHECK);
        Assert.Equal(10, Launcher.m_dicResourceData.Count);
        Assert.Equal("wan", Launcher.GetData(6002).resource);
        Assert.Null(Launcher.GetData(6001));
        Assert.Equal("highway", Assert.IsType<MMapData>(Launcher.GetData(1002)).resource);
        // GetData also takes the first option entry of a category, and here that entry resolves to
        // the sedan row.
        var ego = Launcher.m_userOptionListData.DicCategortyOption[OPTION_CATEGORY.EgoVehicle].ListCategortyOption[0];
        Assert.Equal("sedan", Assert.IsType<MEgoVehicleData>(Launcher.GetData(ego)).resource);
        Assert.IsType<MMovingObjectData>(Launcher.GetData(10001));
        // The SensorData row gives a plain MData.
        Assert.IsType<MData>(Launcher.GetData(8001));
    }

    [Fact]
    public void OnlineCheckDownloadsTheOwnedBundlesAndASecondCheckFindsNothingNew()
    {
        Start();
        Own(1001, 2001, 3001, 4001, 5001, 7001, 10001);
        string[] owned = { "city.scene", "citymapprefab.prefab", "common.shader", "cone.obstacle", "drone.movingobject", "recorder.function", "sedan.vehicle", "truck.vehicle", "walker.pedestrian", "win" };
        Bucket(owned);
        var trail = Check();
        Assert.Subset(trail.ToHashSet(), new HashSet<S> { S.BUNDLE_DOWNLOAD, S.BUNDLE_DOWNLOADING, S.BUNDLE_COMPLETE });
        Assert.Equal(owned.Append("assetversion.json").Append("win.manifest").OrderBy(f => f), Files());
        var dlg = UnityEngine.Object.FindObjectOfType<UIAssetBundleDownload>();
        // Eleven downloads are counted, while Files lists twelve entries. CurDownCount peaked at 5
        // during the check.
        Assert.Equal((11, 11, 5), (dlg.MaxCount, dlg.CurCount, maxDown));
        Assert.Matches(@"^\d+ / 11$", dlg.m_txCount.text);
        Assert.False(MainUIManager.instance.UIOpenChecked(UI_TYPE.ASSETBUNDLEDOWN));
        Assert.Equal(new[] { "city.scene" }, AssetBundleManager.AssetBundleManifestObject.GetAllAssetBundles());
        // The setter is private, so reflection clears the manifest; the second check then has to
        // load it again.
        typeof(AssetBundleManager).GetProperty("AssetBundleManifestObject").SetValue(null, null); // as at a new start
        // The second check goes from BUNDLE_CHECK straight to BUNDLE_COMPLETE, with no download
        // state between.
        Assert.Equal(new[] { S.BUNDLE_CHECK, S.BUNDLE_COMPLETE, S.LAUNCHER_START }, Check());
        Own(1002);
        Bundle("highway.scene");
        Assert.Contains(S.BUNDLE_DOWNLOADING, Check());
        // The same dialog object is used again, and its counters restart for the one new bundle.
        Assert.Equal((1, 1), (dlg.MaxCount, dlg.CurCount));
        Assert.InRange(dlg.m_StateProgress.value, 0f, 1f);
    }

    [Fact]
    public void NotEnoughSpaceNoticesTheMissingMbCountsDownAndQuits()
    {
        Start();
        Bucket();
        // The file claims 10^12 bytes more than the disk has free.
        using (var f = File.Create(B + V + "big.shader")) f.SetLength(new DriveInfo(Data).AvailableFreeSpace + 1_000_000_000_000);
        int frames = 0;
        // ++frames > 0 is always true; it only counts frames until the launcher quits.
        Check(() => ++frames > 0 && EngineHost.Quitting);
        // With 10^6 bytes per Mb the shortfall is about 1,000,000, where 2^20 bytes would give
        // about 953,674. The range allows for small changes in free space.
        Assert.InRange(long.Parse(Regex.Match(Notice, @"enough space to store the data (\d+)Mb\. \n It ends after 0 seconds").Groups[1].Value), 990_000, 1_010_000);
        // More than 150 frames at 30 frames a second means over five seconds of countdown before
        // quitting.
        Assert.True(EngineHost.Quitting && frames > 150);
    }

    [Fact]
    public void SetOptionChangesTheBundlesPickedAndTheFunctionCheck()
    {
        Start();
        Bucket("recorder.function");
        Assert.False(Launcher.CheckOptionID(7001));
        Check();
        Assert.DoesNotContain("recorder.function", Files());
        Own(7001);
        Assert.True(Launcher.CheckOptionID(7001));
        Check();
        Assert.Contains("recorder.function", Files());
    }

    [Fact]
    public void OnlyVisibleOwnedNotExcludedOptionsPickBundlesAndMapPrefabsGoWithTheirMap()
    {
        Start();
        Own(1001, 2001, 5001, 7002);
        // Setting state 2 on the first Obstacle option, cone 5001, keeps cone.obstacle from being
        // downloaded although it is owned.
        Launcher.m_userOptionListData.DicCategortyOption[OPTION_CATEGORY.Obstacle].ListCategortyOption[0].State = 2;
        Bucket("city.scene", "citymapprefab.prefab", "highway.scene", "highwaymapprefab.prefab", "sedan.vehicle", "truck.vehicle", "cone.obstacle", "radar.function");
        Check();
        // The highway map and its prefab stay out because 1002 is not owned. Truck is not owned
        // either, and radar has default_value 3.
        Assert.Equal(new[] { "assetversion.json", "city.scene", "citymapprefab.prefab", "sedan.vehicle", "win.manifest" }, Files());
        // Five files are stored but four are counted, matching the twelve stored and eleven
        // counted in the full check.
        Assert.Equal(4, UnityEngine.Object.FindObjectOfType<UIAssetBundleDownload>().MaxCount);
        Assert.False(Launcher.CheckOptionID(7002));
    }
}
