using System;
using System.Collections.Generic;
using System.IO;
using AssetBundles;
using UnityEngine;

// Compares the bundles listed in S3 with the versions saved in the bundle folder
// (assetversion.json) and gives the client data tables (<name>.cldata, CSV).
public class AssetBundleDownloader : Single.MonoSingleton<AssetBundleDownloader>
{
    const string VersionFileName = "assetversion.json";

    public string m_NewBundlePath = string.Empty;
    public List<AssetVersionData> m_reqDownloadList = new List<AssetVersionData>();

    // Loads the manifest of the bundles already in the folder; nothing is requested yet.
    public override void Initialize()
    {
        base.Initialize();
        AssetBundleManager.Initialize();
        m_reqDownloadList.Clear();
    }

    // Requests each listed bundle whose saved version differs; done(true) when any is requested.
    public void BundleVersionCheck(List<string> listKeys, Action<bool> done)
    {
        Dictionary<string, string> saved = new Dictionary<string, string>();
        foreach (AssetVersionData data in LoadVersionData())
        {
            saved[data.Key] = data.Version;
        }

        m_reqDownloadList.Clear();
        foreach (string strKey in listKeys)
        {
            string strName = Path.GetFileName(strKey);
            string strVersion;
            if (!saved.TryGetValue(strName, out strVersion) || strVersion != strKey)
            {
                m_reqDownloadList.Add(new AssetVersionData { Key = strName, Version = strKey });
            }
        }
        done(m_reqDownloadList.Count > 0);
    }

    // Saves the versions of the requested bundles that are now in the folder.
    public void CompleteDownSaveVersionData()
    {
        AssetVersionDataList saved = new AssetVersionDataList { List = LoadVersionData() };
        foreach (AssetVersionData data in m_reqDownloadList)
        {
            if (!File.Exists(BundleFolder + data.Key)) continue;
            saved.List.RemoveAll(x => x.Key == data.Key);
            saved.List.Add(data);
        }
        File.WriteAllText(BundleFolder + VersionFileName, JsonUtility.ToJson(saved));
        m_reqDownloadList.Clear();
    }

    // The client data table of that name, or null when it is not downloaded.
    public string GetLoadClientData(string strName)
    {
        string strPath = AssetBundleManager.BaseDownloadingURL + strName + ".cldata";
        return File.Exists(strPath) ? File.ReadAllText(strPath) : null;
    }

    [Serializable]
    public class AssetVersionDataList
    {
        public List<AssetVersionData> List = new List<AssetVersionData>();
    }

    string BundleFolder { get { return Application.dataPath + m_NewBundlePath; } }

    List<AssetVersionData> LoadVersionData()
    {
        string strPath = BundleFolder + VersionFileName;
        return File.Exists(strPath) ? JsonUtility.FromJson<AssetVersionDataList>(File.ReadAllText(strPath)).List : new List<AssetVersionData>();
    }
}
