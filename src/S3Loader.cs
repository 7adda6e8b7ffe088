/*
 * Lists and uploads objects in two S3 buckets for a launcher, keeping the results in public lists
 * that other code reads. Each listing method clears its target list and sends an asynchronous
 * ListObjects request whose prefix is built from the current server root. It then fills the list
 * inside the SDK callback, so a list is complete only once that callback has run. GetObjects
 * chains a simulator listing into GetMgeoList and starts GetScenarioRunnerList alongside it.
 * FindVersion reads the runner list, so that listing must have finished first, and the bundle
 * listing follows S3 paging and can fall back to an unversioned prefix.
 */
using System.Collections.Generic;
using UnityEngine;

using Amazon;
using Amazon.CognitoIdentity;
using Amazon.S3;
using Amazon.S3.Model;

using WebMsg;
using System.IO;
using UnityEngine.Events;

/// <summary>
/// Pairs a listed bundle object with an Option, which stays null when none is given.
/// </summary>
public struct S3BundleDownOption
{
    public S3Object m_Bundle;
    public Option m_Option;

    public S3BundleDownOption(S3Object _Bundle, Option _Option = null)
    {
        m_Bundle = _Bundle;
        m_Option = _Option;
    }
}

public class S3Loader : Single.MonoSingleton<S3Loader>
{

    /// <summary>
    /// s3OneBuild serves the simulator, viewer, map data, bundle and scenario listings and the
    /// upload; s3ScenarioRunner serves only the runner listing.
    /// </summary>
    public S3KEY s3OneBuild;
    public S3KEY s3ScenarioRunner;

    /// <summary>
    /// These lists are filled asynchronously by the listing methods below, so reading one right
    /// after a call can still see the cleared, empty list.
    /// </summary>
    public List<S3Object> m_ListReleaseVersions = new List<S3Object>();
    public List<S3Object> m_ListBundleList = new List<S3Object>();
    public List<S3Object> m_ListScenarioList = new List<S3Object>();
    public List<S3Object> m_ListMgeoViewerList = new List<S3Object>();
    public List<S3Object> m_ListMgeoDataList = new List<S3Object>();

    public List<S3Object> m_ListScenarioRunner = new List<S3Object>();
    /// <summary>
    /// Runner archives that matched a server version in FindVersion, in the order of that version
    /// list.
    /// </summary>
    public List<S3Object> m_CheckVersionScenarioRunner = new List<S3Object>();

    /// <summary>
    /// Every version passed to FindVersion, whether or not a matching archive was found.
    /// </summary>
    public List<string> m_ServertoVersionScenarioRunner = new List<string>(); 

    private void Start()
    {
        // The AWS SDK for Unity needs this initializer on a GameObject before its clients are
        // used, and the HTTP option routes SDK requests through UnityWebRequest.
        UnityInitializer.AttachToGameObject(gameObject);
        AWSConfigs.HttpClient = AWSConfigs.HttpClientOption.UnityWebRequest;
    }

    /// <summary>
    /// Maps the server root to the stage folder name used in the one-build bucket: DevServer and
    /// CustomServer give "Debug", ServiceServer "Release", BetaServer "Stage", and any other root
    /// keeps the default "Debug".
    /// </summary>
    public string GetDefinepath()
    {
        string strDebugRelease = "Debug";
        switch (WebNetworkManager.instance.serverRoot)
        {
            case WebNetworkManager.ServerRoot.DevServer:
            case WebNetworkManager.ServerRoot.CustomServer:
                {
                    strDebugRelease = "Debug";
                }
                break;
            case WebNetworkManager.ServerRoot.ServiceServer:
                {
                    strDebugRelease = "Release";
                }
                break;
            case WebNetworkManager.ServerRoot.BetaServer:
                {
                    strDebugRelease = "Stage";
                }
                break;
            default: break;
        }
        return strDebugRelease;
    }

    /// <summary>
    /// Uses lower-case stage names ("develop", "release", "beta") that differ from GetDefinepath,
    /// so the scenario runner bucket has its own folder naming. The list is cleared first, so each
    /// listing holds every build once.
    /// </summary>
    public void GetScenarioRunnerList()
    {
        string strDebugRelease = "develop";
        switch (WebNetworkManager.instance.serverRoot)
        {
            case WebNetworkManager.ServerRoot.DevServer:
            case WebNetworkManager.ServerRoot.CustomServer:
                {
                    strDebugRelease = "develop";
                }
                break;
            case WebNetworkManager.ServerRoot.ServiceServer:
                {
                    strDebugRelease = "release";
                }
                break;
            case WebNetworkManager.ServerRoot.BetaServer:
                {
                    strDebugRelease = "beta";
                }
                break;
            default: break;
        }


        // With ServiceServer, for example, the prefix becomes "scenario_runner/release/windows/".
        string strOSType = "windows";
        // Cleared before the request is sent, because the callback only appends.
        m_ListScenarioRunner.Clear();
        ListObjectsRequest request = new ListObjectsRequest()
        {
            BucketName = s3ScenarioRunner.S3BucketName,
            Prefix = "scenario_runner/" + strDebugRelease + "/" + strOSType + "/",
        };
        s3ScenarioRunner.Client.ListObjectsAsync(request, (scenariorunner) =>
        {

            // On a failed request the list stays empty and no error is reported.
            if (scenariorunner.Exception == null)
            {
                scenariorunner.Response.S3Objects.ForEach((ScenarioRunner) =>
                {
                    // Only keys that end in ".zip" count as scenario runner builds.
                    if (ScenarioRunner.Key.EndsWith(".zip"))
                    {
                        m_ListScenarioRunner.Add(ScenarioRunner);
                    }
                });
            }
        });
    }
    /// <summary>
    /// Matches each server-reported version against the listed runner archives by name. If
    /// m_ListScenarioRunner has not been filled yet, nothing is found. Both lists are rebuilt on
    /// each call.
    /// </summary>
    public void FindVersion(List<string> VersionList)
    {
        m_CheckVersionScenarioRunner.Clear();
        m_ServertoVersionScenarioRunner.Clear();
        for (int i = 0; i < VersionList.Count; i++)
        {
            MLog.Log(LOG_LEVEL.LEVEL1, "Scenario Runner Version : " + VersionList[i]);
            // Recorded before the lookup, so this list can hold more entries than
            // m_CheckVersionScenarioRunner.
            m_ServertoVersionScenarioRunner.Add(VersionList[i]);
            MLog.Log(LOG_LEVEL.LEVEL3, "Count of list scenario runner: " + m_ListScenarioRunner.Count.ToString());

            // The archive of a version is named "ScenarioRunner_<version>.zip", so "1.1" does not
            // match "1.10".
            S3Object runnerVersionObject = m_ListScenarioRunner.Find(X => X.Key.EndsWith("_" + VersionList[i] + ".zip"));
            if (runnerVersionObject != null) {
                m_CheckVersionScenarioRunner.Add(runnerVersionObject);
            }
        }
    }


    /// <summary>
    /// Lists viewer builds for the current stage; for ServiceServer the prefix is
    /// "mgeo_mscenario_editor/mgeo_viewer/Release/".
    /// </summary>
    public void GetMgeoList()
    {
        string strWinLin = "win";

        string strDebugRelease = GetDefinepath();

        m_ListMgeoViewerList.Clear();
        ListObjectsRequest request = new ListObjectsRequest()
        {
            BucketName = s3OneBuild.S3BucketName,
            Prefix = "mgeo_mscenario_editor/mgeo_viewer/" + strDebugRelease + "/",
        };
        s3OneBuild.Client.ListObjectsAsync(request, (MgeoViewerObject) =>
        {

            if (MgeoViewerObject.Exception == null)
            {
                MgeoViewerObject.Response.S3Objects.ForEach((MgeoViewer) =>
                {
                    // Keeps only Windows viewer objects, whose '_'-separated name has a "win" part.
                    if (MgeoViewer.Key.Contains("_" + strWinLin))
                    {
                        m_ListMgeoViewerList.Add(MgeoViewer);
                    }
                });
            }

            // Logged whether or not the request failed; after a failure the count is 0 because the
            // list was cleared.
            Debug.Log(string.Format("[S3] GetMgeoList {0}", m_ListMgeoViewerList.Count));
        });
    }

    /// <summary>
    /// Lists map data archives of one viewer version; with ServiceServer and version "1.2" the
    /// prefix is "mgeo_mscenario_editor/mgeo_viewer/mgeodata/Release/1.2/".
    /// </summary>
    public void GetMgeoDataList(string strSelectVersion)
    {
        string strDebugRelease = GetDefinepath();


        m_ListMgeoDataList.Clear();

        ListObjectsRequest request = new ListObjectsRequest()
        {
            BucketName = s3OneBuild.S3BucketName,
            Prefix = "mgeo_mscenario_editor/mgeo_viewer/mgeodata/" + strDebugRelease+"/"+ strSelectVersion + "/",
        };
        s3OneBuild.Client.ListObjectsAsync(request, (MgeoDataObject) =>
        {

            if (MgeoDataObject.Exception == null)
            {
                MgeoDataObject.Response.S3Objects.ForEach((MgeoData) =>
                {
                    // Matches ".zip" anywhere in the key, not only at its end.
                    if (MgeoData.Key.Contains(".zip"))
                    {
                        m_ListMgeoDataList.Add(MgeoData);
                    }
                });
            }

            Debug.Log(string.Format("[S3] GetMgeoDataList {0}", m_ListMgeoDataList.Count));
        });
    }

    /// <summary>
    /// Fills m_ListBundleList, following S3 pagination, then reports through action whether the
    /// versioned prefix was used. On an exception, action is called with the list so far.
    /// </summary>
    private void RequestListObjectsAsync(ListObjectsRequest req, bool isNewBundle, System.Action<bool> action=null)
    {
        // Read once here and captured by the callback, so the filter and the fallback prefix keep
        // the stage name from the time of this call.
        string strDebugRelease = GetDefinepath();

        string strWinLin = "win";

        s3OneBuild.Client.ListObjectsAsync(req, (res) => {
            var req2 = res.Request;
            var resp = res.Response;

            if (res.Exception != null)
            {
                Debug.Log(string.Format("Exception occurred while requestion bundle list: {0}", res.Exception));
                if (action != null)
                    action(isNewBundle);
                return;
            }
            else
            {
                foreach (var item in resp.S3Objects)
                {
                    var key = item.Key;

                    // A key is kept only if it contains "Bundle", the stage name and "win", so
                    // this filter is applied on top of the prefix.
                    if (key.Contains("Bundle") && key.Contains(strDebugRelease) && key.Contains(strWinLin))
                    {
                        m_ListBundleList.Add(item);
                    }
                }

                // Runs only for the versioned request. If none of its first page's keys matched,
                // the same list is refilled from "Asset/Bundle/<stage>/win" and the callback later
                // receives false. Because this check comes before the paging check, a truncated
                // first page with no matches falls back instead of reading further pages.
                if (isNewBundle && m_ListBundleList.Count == 0)
                {
                    req = new ListObjectsRequest()
                    {
                        BucketName = s3OneBuild.S3BucketName,
                        Prefix = "Asset/Bundle/" + strDebugRelease + "/" + strWinLin,
                    };

                    RequestListObjectsAsync(req, false, action);
                    return;
                }

                // Further pages are requested only after at least one match. The request is reused
                // with its Marker moved to the response's NextMarker, and isNewBundle is kept.
                if (m_ListBundleList.Count > 0 && resp.IsTruncated)
                {
                    req2.Marker = resp.NextMarker;

                    RequestListObjectsAsync(req2, isNewBundle, action);
                    return;
                }

                if (action != null)
                    action(isNewBundle);
            }
        });
    }

    /// <summary>
    /// Clears m_ListBundleList and lists bundles of one version, e.g.
    /// "Asset/Bundle/Release/1.2/win" for ServiceServer. action gets true when the versioned
    /// listing was used, including when that first request failed, and false after falling back.
    /// </summary>
    public void GetBundleList(string strSelectVersion, System.Action<bool> action = null)
    {
        string strDebugRelease = GetDefinepath();

        string strOSType = "win";
        m_ListBundleList.Clear();
        ListObjectsRequest request = new ListObjectsRequest()
        {
            BucketName = s3OneBuild.S3BucketName,
            Prefix = "Asset/Bundle/" + strDebugRelease + "/" + strSelectVersion + "/" + strOSType,

        };
        RequestListObjectsAsync(request, true, action);
    }
    public void GetObjects(System.Action action = null)
    {
        string strDebugRelease = GetDefinepath();

        // "Window" is matched as a substring of each key rather than being part of the prefix.
        string strOSType = "Window";
        string strPrefix = "Asset/Simulator/";
        // No trailing slash is added, so the prefix is, for example, "Asset/Simulator/Debug" and
        // also matches sibling folders that start with that text.
        strPrefix += strDebugRelease;

        ListObjectsRequest request = new ListObjectsRequest()
        {
            BucketName = s3OneBuild.S3BucketName,
            Prefix = strPrefix,
        };

        m_ListReleaseVersions.Clear();
        m_ListBundleList.Clear();

        s3OneBuild.Client.ListObjectsAsync(request, (simulatorObject) =>
        {
            if (simulatorObject.Exception == null)
            {
                var resp = simulatorObject.Response;
                {
                    foreach (var item in resp.S3Objects)
                    {
                        // A non-empty PlatformName keeps only keys containing it. With none set,
                        // only keys with at most three '_'-separated parts are kept:
                        // "a/Simulator_Window_1.0.zip" (three parts) passes and
                        // "a/Simulator_X_Window_1.0.zip" (four) is dropped.
                        bool isExSimulator = !string.IsNullOrEmpty(LauncherManager.instance.PlatformName);

                        if (item.Key.Contains("Simulator"))
                        {
                            if (!isExSimulator || item.Key.Contains(LauncherManager.instance.PlatformName))
                            {
                                if(isExSimulator || ((item.Key.Split('_').Length <= 3)))
                                {
                                    if (item.Key.Contains(strDebugRelease)&& item.Key.Contains(strOSType))
                                    {
                                        m_ListReleaseVersions.Add(item);
                                    }
                                }
                               
                            }
                        }
                    }
                }
                Debug.Log(string.Format("[S3] m_ListReleaseVersions {0}", m_ListReleaseVersions.Count));
            }
            // action runs even when the listing failed, and GetMgeoList starts only after this
            // callback.
            if (action != null)
                action();
            GetMgeoList();
        });

        // Sent right away without waiting for the simulator listing, so the runner list fills
        // independently.
        GetScenarioRunnerList();

    }

    /// <summary>
    /// Lists every object under the fixed prefix into m_ListScenarioList with no further filtering.
    /// </summary>
    public void GetScenarioObjects()
    {
        ListObjectsRequest request = new ListObjectsRequest()
        {
            BucketName = s3OneBuild.S3BucketName,
            Prefix = "SOLVOTIXDefault/",

        };

        m_ListScenarioList.Clear();

        s3OneBuild.Client.ListObjectsAsync(request, (scenarioObject) =>
        {
            if (scenarioObject.Exception == null)
            {
                var resp = scenarioObject.Response;
                {
                    foreach (var item in resp.S3Objects)
                    {
                        m_ListScenarioList.Add(item);
                    }

                }
            }
        });
    }


    /// <summary>
    /// Uploads the stream under strFileName as the object key with a public-read ACL. The empty
    /// callback means neither success nor failure is observed here. The stream is not closed here,
    /// so the caller must keep it open until the upload finishes.
    /// </summary>
    public void UPLoadScenario(string strFileName, FileStream stream)
    {
        PutObjectRequest putRq = new PutObjectRequest()
        {
            BucketName = s3OneBuild.S3BucketName,
            Key = strFileName,
            InputStream = stream,
            CannedACL = S3CannedACL.PublicRead,
        };
        s3OneBuild.Client.PutObjectAsync(putRq, (uploadObject) =>
        {
        });

    }

}
