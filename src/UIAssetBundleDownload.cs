/*
 * A dialog that downloads a list of files and shows progress, in one of two modes chosen by the
 * parameter type passed to SetParam. Bundle mode filters the bundles against the downloader's
 * request list and runs up to five downloads at once. It learns of progress and completion through
 * the DownCheck and EndPoint callbacks, which find items by file name. File mode downloads one
 * file after another and can unzip each one, and both modes call the parameter's action once every
 * download has ended.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;


using Amazon;
using Amazon.CognitoIdentity;
using Amazon.S3;
using Amazon.S3.Model;

using WebMsg;

public class UIAssetBundleDownload : Dialog
{
    private const string DownLoadProjectURL = "https://bundle-storage.example/";

    public class BundleDownloadParam : Dialog.Param
    {
        public System.Action action;
        public List<S3BundleDownOption> m_ListBundleList = new List<S3BundleDownOption>();

        public BundleDownloadParam(System.Action _action, List<S3BundleDownOption> _ListBundleList)
        {
            action = _action;
            m_ListBundleList = _ListBundleList;
        }
    }

    public class S3FileDownloadParam : Dialog.Param
    {
        public System.Action action;
        public List<S3Object> m_DownFileList = new List<S3Object>();

        public string strS3Path = string.Empty;
        public string strDownPath = string.Empty;
        public bool Unzip = false;

        public S3FileDownloadParam(System.Action _action, List<S3Object> _ListBundleList, string _strS3Path , string _strDownPath, bool _Unzip = false)
        {
            action = _action;
            m_DownFileList = _ListBundleList;
            strS3Path = _strS3Path;
            strDownPath = _strDownPath;
            Unzip = _Unzip;
        }
    }


    public Slider m_StateProgress;
    public Text m_txProgress;
    public Text m_txFileName;
    public Text m_txCount;

    /// <summary>
    /// CurCount counts finished downloads and MaxCount the downloads to run; both are reset when a
    /// mode starts.
    /// </summary>
    public int CurCount = 1;
    public int MaxCount = 0;

    /// <summary>
    /// Caps concurrent bundle downloads; CurDownCount rises when one starts and falls in EndPoint.
    /// </summary>
    private int MaxDownCount = 5;
    private int CurDownCount = 0;

    private BundleDownloadParam bundleDownloadParam;
    private S3FileDownloadParam s3FileDownloadParam;

    /// <summary>
    /// Check and Percent are updated from the download callbacks; Start marks a bundle download
    /// already launched so it is not started twice.
    /// </summary>
    public class DownItem
    {
        public IEnumerator DownLoad;

        public bool Start = false;
        public bool Check = false;

        public float Percent = 0.0f;

        public string strName = string.Empty;
        public string strDownPath = string.Empty;
        public string strUnzipPath = string.Empty;
    }

    List<DownItem> downItems = new List<DownItem>();

    public override void SetParam(Param _param)
    {
        // Exact type comparison: any other parameter, including a subclass of BundleDownloadParam,
        // takes the file path, and a parameter that is not an S3FileDownloadParam makes the cast
        // throw.
        if (_param.GetType() == typeof(BundleDownloadParam))
        {
            bundleDownloadParam = (BundleDownloadParam)_param;
            AssetBundleDownLoad();
        }
        else
        {
            s3FileDownloadParam = (S3FileDownloadParam)_param;
            S3FileDown();
        }
    }


    
    public void S3FileDown()
    {
        MaxCount = s3FileDownloadParam.m_DownFileList.Count;
        CurCount = 0;
        StartCoroutine(co_FileDownload());
    }

    IEnumerator co_FileDownload()
    {
        // A local list, separate from the downItems field, so DownCheck and EndPoint do not see
        // these items.
        List<DownItem> downItems = new List<DownItem>();

        foreach (var item in s3FileDownloadParam.m_DownFileList)
        {
            string[] sNames = item.Key.Split('/');
            // The file name is the last '/' segment of the key, e.g. "a/b/runner.zip" gives
            // "runner.zip".
            string strName = sNames[sNames.Length - 1];

            DownItem downItem = new DownItem();
            downItem.Check = false;
            downItem.strName = strName;

            // Only unzip downloads get a strDownPath, which later selects them for extraction. The
            // parameter's strDownPath is joined directly with the name, so it needs a trailing
            // separator.
            if (s3FileDownloadParam.Unzip == true)
            {
                downItem.strDownPath = s3FileDownloadParam.strDownPath + strName;
                downItem.strUnzipPath = s3FileDownloadParam.strDownPath;
            }

            downItem.DownLoad = LauncherManager.instance.Post(s3FileDownloadParam.strS3Path + item.Key, strName, "/ScenarioRunner/", LauncherManager.instance.DownLoadPathFileSave, DownProgress);

            downItems.Add(downItem);
        }

        m_txCount.text = string.Format("{0} / {1}", CurCount, MaxCount);

        for (int i = 0; i < downItems.Count; i++)
        { 
            m_txCount.text = string.Format("{0} / {1}", i+1, MaxCount);

            // Downloads run one at a time, each finishing (and being unzipped) before the next
            // starts.
            yield return StartCoroutine(downItems[i].DownLoad);

            if (string.IsNullOrEmpty(downItems[i].strDownPath) == false)
            {
                m_txFileName.text = string.Format("File Unzip ing...");
                // Reuses DownProgress, so the bar shows extraction progress after the download
                // progress.
                yield return StartCoroutine(ZipHelper.UnZipFilesAsync(downItems[i].strDownPath, downItems[i].strUnzipPath, null, true, DownProgress));
            }

        }

        s3FileDownloadParam.action();
    }

    void DownProgress(float fPercent)
    {
        // fPercent is a fraction from 0 to 1; 0.375 shows "37%" because the cast truncates.
        m_txProgress.text = string.Format("{0}%", (int)(fPercent * 100.0f));
        m_StateProgress.value = fPercent;
    }

    public void AssetBundleDownLoad()
    {
        MaxCount = bundleDownloadParam.m_ListBundleList.Count;
        CurCount = 0;
        downItems.Clear();

        StartCoroutine(PercentCheck());
    }



    IEnumerator PercentCheck()
    {
        // MaxCount is counted again here from the bundles that pass the filter, replacing the
        // value set in AssetBundleDownLoad.
        MaxCount = 0;

        foreach (var item in bundleDownloadParam.m_ListBundleList)
        {
            string[] sNames = item.m_Bundle.Key.Split('/');
            string strName = sNames[sNames.Length - 1];

            string[] sExNames = strName.Split('.');
            string strfileName = sExNames[0];

            // When the downloader has a request list, a bundle is kept only if its name before the
            // first '.' equals that of a requested key, e.g. "map.bundle" matches "map.unity3d".
            // With an empty request list every bundle is kept.
            if(AssetBundleDownloader.instance.m_reqDownloadList.Count != 0)
            {
                AssetVersionData FindKey = null;

                foreach (var bundle in AssetBundleDownloader.instance.m_reqDownloadList)
                {
                    string strBundleName = bundle.Key.Split('.')[0];
                    if (strfileName.Equals(strBundleName))
                    {
                        FindKey = bundle;
                        break;
                    }
                }

                if (FindKey == null)
                {
                    continue;
                }
            }


            MaxCount++;

            DownItem downItem = new DownItem();
            downItem.Check = false;
            downItem.strName = strName;

            downItem.DownLoad = LauncherManager.instance.Postprogress(DownLoadProjectURL + item.m_Bundle.Key, strName, LauncherManager.instance.NewBundlePath, LauncherManager.instance.DownLoadPathFileSave, DownCheck, EndPoint);

            downItems.Add(downItem);
        }

        // With no bundles to download the loop is skipped and the action runs at once.
        bool Check = MaxCount > CurCount;
        string strDownLoading = "[Downloading]";
        int loadCount = 0;

        while (Check)
        {
            // The text percent counts finished files, while the slider below averages per-file
            // progress: with 1 of 4 done and another at 0.5, the text shows 25% and the slider
            // 0.375.
            float fPercent = (float)CurCount / MaxCount;

            m_txProgress.text = string.Format("{0}%", (int)(fPercent * 100.0f));
            m_txCount.text = string.Format("{0} / {1}", CurCount, MaxCount);

            float Percent = 0.0f;
      
            for (int i = 0; i < downItems.Count; ++i)
            {
                if (downItems[i].Start == false)
                {
                    // Launches waiting downloads in list order until five run at once; later
                    // passes start more as EndPoint frees slots.
                    if (CurDownCount < MaxDownCount)
                    {
                        downItems[i].Start = true;
                        StartCoroutine(downItems[i].DownLoad);
                        CurDownCount++;
                    }
                }
                
                Percent += downItems[i].Percent;
            }

            m_StateProgress.value = Percent / MaxCount;


            // loadCount cycles from 0 to 5, so the label shows one to six dots.
            string dots = ".";
            for (int i = 0; i < loadCount; i++)
            {
                dots += ".";
            }
            loadCount++;
            if (loadCount > 5)
            {
                loadCount = 0;
            }
            m_txFileName.text = strDownLoading + dots;
            yield return new WaitForSeconds(0.3f);
            // Polls every 0.3 s and ends only when every counted download has reported through
            // EndPoint.
            Check = CurCount != MaxCount;
        }

        bundleDownloadParam.action();
    }

    void DownCheck(string strName , float fPercent)
    {
        // Items are found by file name, so names must be unique within the list; with duplicates
        // only the first item is updated.
        int FindIndex = downItems.FindIndex(x => x.strName.Equals(strName));
        if (FindIndex != -1)
        {
            downItems[FindIndex].Percent = fPercent;
        }
    }

    /// <summary>
    /// Marks the download finished, counts it and frees a concurrency slot; an unknown name changes
    /// nothing and is logged at a different level.
    /// </summary>
    void EndPoint(string strName)
    {
        int FindIndex = downItems.FindIndex(x => x.strName.Equals(strName));
        if (FindIndex != -1)
        {
            downItems[FindIndex].Check = true;
            downItems[FindIndex].Percent = 1.0f;
            CurCount++;
            CurDownCount--;

            MLog.Log(LOG_LEVEL.LEVEL0, "[AssetBundleDown] Downloading Complete " + strName);
        }
        else
        {
            MLog.Log(LOG_LEVEL.LEVEL4, "[AssetBundleDown] Downloading Error " + strName);
        }
    }
}
