// Replacement of the engine's asset-bundle manager sample (not the sample), with only the members
// the launcher calls: the bundle names come from the text manifest of the platform bundle ("win").
using System.IO;
using System.Linq;
using UnityEngine;

namespace AssetBundles
{
    public static class AssetBundleManager
    {
        const string PlatformName = "win";

        public static string BaseDownloadingURL { get; private set; }

        public static AssetBundleManifest AssetBundleManifestObject { get; private set; }

        public static void SetSourceAssetBundleURL(string dataPath, string relativePath)
        {
            BaseDownloadingURL = dataPath + relativePath;
        }

        // Reads "Name: <bundle>" lines of <bundle folder>/win.manifest; null while there is none.
        public static void Initialize()
        {
            string file = Path.Combine(BaseDownloadingURL ?? Application.dataPath, PlatformName + ".manifest");
            AssetBundleManifestObject = !File.Exists(file) ? null : new AssetBundleManifest(File.ReadAllLines(file)
                .Select(l => l.Trim()).Where(l => l.StartsWith("Name:")).Select(l => l.Substring(5).Trim()).ToArray());
        }
    }
}
