/*
 * Writes and reads JSON files at Application.dataPath + strFolder + strFileName, joined as plain
 * strings, so strFolder needs its trailing separator. CreateJsonFile creates the folder first.
 */
using System.IO;
using UnityEngine;

// JSON files under the data folder.
public static class DataManager
{
    public static void CreateJsonFile(string strFolder, string strFileName, string strJson)
    {
        Directory.CreateDirectory(Application.dataPath + strFolder);
        File.WriteAllText(Application.dataPath + strFolder + strFileName, strJson);
    }

    public static T LoadJsonFile<T>(string strFolder, string strFileName)
    {
        return JsonUtility.FromJson<T>(File.ReadAllText(Application.dataPath + strFolder + strFileName));
    }
}
