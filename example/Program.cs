// The start: does the engine's part and no more. Settings come from the environment (README).
using System;
using Amazon.S3;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Each setting is an environment variable. When a variable is unset, the value already in place is
/// kept. The scene objects are then created with values from the same source.
/// </summary>
static class Program
{
    /// <summary>
    /// Returns the environment variable when it is set, or value otherwise. Callers pass the
    /// field's current value, so an unset variable keeps that default.
    /// </summary>
    static string Setting(string name, string value)
    {
        return Environment.GetEnvironmentVariable(name) ?? value;
    }

    static void Main()
    {
        Application.dataPath = Setting("LAUNCHER_DATA", Application.dataPath);
        AmazonS3Client.Root = Setting("LAUNCHER_BUCKETS", AmazonS3Client.Root);
        // LAUNCHER_HOSTS holds comma-separated host=root pairs. For example, "a=x,b=y" maps a to x
        // and b to y, and empty entries between commas are skipped.
        foreach (string pair in Setting("LAUNCHER_HOSTS", "").Split(',', StringSplitOptions.RemoveEmptyEntries))
        {
            // The split is at the first '=' only, so a root that itself contains '=' stays whole.
            string[] hostRoot = pair.Split('=', 2);
            UnityWebRequest.HostMap[hostRoot[0]] = hostRoot[1];
        }
        LocalServer.URL = Setting("LAUNCHER_LICENSE_SERVER", LocalServer.URL);

        // The scene's objects with their scene values.
        new GameObject("MainUIManager").AddComponent<MainUIManager>();
        new GameObject("LauncherManager").AddComponent<LauncherManager>();
        S3Loader s3Loader = new GameObject("S3Loader").AddComponent<S3Loader>();
        s3Loader.s3OneBuild = new S3KEY { S3BucketName = Setting("LAUNCHER_BUCKET", "onebuild") };
        s3Loader.s3ScenarioRunner = new S3KEY { S3BucketName = Setting("LAUNCHER_RUNNER_BUCKET", "scenariorunner") };
        WebNetworkManager web = new GameObject("WebNetworkManager").AddComponent<WebNetworkManager>();
        // Enum.Parse is case-sensitive and throws ArgumentException for a name that is not a
        // ServerRoot member.
        web.serverRoot = Enum.Parse<WebNetworkManager.ServerRoot>(Setting("LAUNCHER_SERVER_ROOT", "CustomServer"));
        web.m_strCustomServerURL = Setting("LAUNCHER_SERVER", web.m_strCustomServerURL);
        SimulatorControlManager control = new GameObject("SimulatorControlManager").AddComponent<SimulatorControlManager>();
        // A non-numeric LAUNCHER_CONTROLLER_PORT makes int.Parse throw FormatException.
        control.m_nControllerPort = int.Parse(Setting("LAUNCHER_CONTROLLER_PORT", control.m_nControllerPort.ToString()));

        EngineHost.Run();
    }
}
