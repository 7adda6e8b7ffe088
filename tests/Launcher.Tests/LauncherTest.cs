/*
 * Gives every launcher test a fresh engine and its own temporary root, which holds the data
 * folder, the S3 bucket root and the asset, bundle and runner hosts, all mapped to file URLs so
 * downloads read local files. The constructor resets state and starts each test offline. A test
 * then lays out files with Put and PutZip, calls StartScene to create the managers and run one
 * frame, and drives the engine with RunUntil. StartWebServer must come before StartScene, because
 * StartScene reads serverURL to point the web manager at the local listener.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Amazon.S3;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test: a clean engine, its own temporary data, bucket and download folders, and the scene
// built as the example builds it.
public abstract class LauncherTest : IDisposable
{
    /// <summary>
    /// A new GUID for each instance keeps the folders of one test apart from another's, and Dispose
    /// deletes this whole tree.
    /// </summary>
    protected readonly string Root = Path.Combine(Path.GetTempPath(), "launcher-test-" + Guid.NewGuid().ToString("N"));
    protected string Data => Root + "/data";
    protected string Assets => Root + "/assets";
    protected LauncherManager Launcher;
    protected S3Loader S3;
    protected WebNetworkManager Web;

    protected LauncherTest()
    {
        // Reset runs before any path is set, so engine state left from the previous test can't
        // leak into this one.
        EngineHost.Reset();
        Directory.CreateDirectory(Data);
        Application.dataPath = Data;
        AmazonS3Client.Root = Root + "/buckets";
        Resources.folder = Path.Combine(AppContext.BaseDirectory, "Resources");
        // HostMap is static, so it is cleared and refilled; each host name then resolves to a
        // folder under Root, e.g. assets.example/Common/Release/version.txt reads
        // Root/assets/Common/Release/version.txt.
        UnityWebRequest.HostMap.Clear();
        UnityWebRequest.HostMap["assets.example"] = "file://" + Assets;
        UnityWebRequest.HostMap["bundle-storage.example"] = "file://" + Root + "/bundles";
        UnityWebRequest.HostMap["runner.example"] = "file://" + Root + "/runner";
        SetOnline(false);
        // Tests that watch the licence polling lower this to 10 ms.
        LocalServer.PollMilliseconds = 1000;
    }

    protected void StartScene()
    {
        new GameObject("MainUIManager").AddComponent<MainUIManager>();
        Launcher = new GameObject("LauncherManager").AddComponent<LauncherManager>();
        S3 = new GameObject("S3Loader").AddComponent<S3Loader>();
        S3.s3OneBuild = new S3KEY { S3BucketName = "onebuild" };
        S3.s3ScenarioRunner = new S3KEY { S3BucketName = "runner" };
        Web = new GameObject("WebNetworkManager").AddComponent<WebNetworkManager>();
        Web.serverRoot = WebNetworkManager.ServerRoot.ServiceServer;
        // serverURL is set only by StartWebServer; without it the web manager stays on
        // ServiceServer.
        if (serverURL != null)
        {
            Web.serverRoot = WebNetworkManager.ServerRoot.CustomServer;
            Web.m_strCustomServerURL = serverURL;
        }
        new GameObject("SimulatorControlManager").AddComponent<SimulatorControlManager>();
        // One engine frame runs so the components just added get their first update before the
        // test goes on.
        EngineHost.Frame();
    }

    // The internet check asks public hosts this machine can't reach: tests begin behind it.
    protected static void SetOnline(bool online)
    {
        // The flag is a private static field, so it is set by reflection; if the field were
        // renamed, GetField would return null and this line would throw.
        typeof(LauncherManager).GetField("checkConnection", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, online);
    }

    protected static bool RunUntil(Func<bool> done, double seconds = 10)
    {
        var watch = Stopwatch.StartNew();
        // done is checked before every frame, so a condition that already holds returns at once
        // without running a frame.
        while (!done())
        {
            // On timeout, or once the engine is quitting, no more frames run; done is asked one
            // last time so a late success still counts.
            if (watch.Elapsed.TotalSeconds > seconds || EngineHost.Quitting) return done();
            EngineHost.Frame();
            Thread.Sleep(1);
        }
        return true;
    }

    protected static string Put(string path, string text)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, text);
        return path;
    }

    // A zip of (name, text) entries; names ending in .exe get the run bit.
    protected static void PutZip(string path, params string[] nameText)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        using var zip = ZipFile.Open(path, ZipArchiveMode.Create);
        // Arguments alternate name and text, so the loop steps by two and reads the text at i + 1.
        for (int i = 0; i < nameText.Length; i += 2)
        {
            var entry = zip.CreateEntry(nameText[i]);
            // Zip keeps the Unix mode in the high 16 bits of the external attributes; octal 755 is
            // rwxr-xr-x, so an extractor that honours it leaves the file runnable.
            if (nameText[i].EndsWith(".exe")) entry.ExternalAttributes = Convert.ToInt32("755", 8) << 16;
            using var writer = new StreamWriter(entry.Open());
            writer.Write(nameText[i + 1]);
        }
    }

    protected static string Notice => MainUIManager.instance.m_txtNotice.text;

    protected static T Field<T>(object target, string name)
    {
        // Reads a public or non-public instance field by name, for UI parts the components don't
        // expose; the cast throws if T doesn't match the field's value.
        return (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(target);
    }

    // The web server stand-in, in-process, with its users; the launcher's custom root points at it.
    public const string Users = @"[
 {""id"":""alice"",""password"":""pw-a"",""userIDX"":7,""userID"":""alice"",""expireTime"":4102444800,""optionList"":[{""option_id"":1001,""State"":1}],""versionList"":[""1.0.0""]},
 {""id"":""bob"",""password"":""pw-b"",""userIDX"":8,""userID"":""bob"",""expireTime"":4102444800,""optionList"":[{""option_id"":2001,""State"":1}],""versionList"":[]}]";

    protected HttpListener StartWebServer()
    {
        // Binding to port 0 lets the OS choose a free port, which is read back and then released
        // so the HTTP listener can take it.
        var socket = new TcpListener(IPAddress.Loopback, 0);
        socket.Start();
        int port = ((IPEndPoint)socket.LocalEndpoint).Port;
        socket.Stop();
        string url = "http://127.0.0.1:" + port + "/";
        // The user list is written to users.json under Root, and its path is passed to
        // WebServerStandIn.Start together with the URL.
        var listener = WebServerStandIn.Start(Put(Root + "/users.json", Users), url);
        serverURL = url;
        return listener;
    }

    string serverURL;

    public void Dispose()
    {
        // A test may already have quit the application, so Quit is called only when the engine
        // isn't quitting yet.
        if (!EngineHost.Quitting) Application.Quit();
        EngineHost.Reset();
        Directory.Delete(Root, true);
    }
}
