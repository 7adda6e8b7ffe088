/*
 * Unzips in a coroutine that the caller must step, one entry per step, so a large archive does not
 * stall a frame. Also converts between bytes and UTF-8 text.
 */
using System;
using System.Collections;
using System.IO;
using System.IO.Compression;
using System.Text;

public static class ZipHelper
{
    // Unzips one entry a frame into strOutPath, reporting progress (0..1), then calls onComplete.
    // Zip passwords are not supported; the launcher passes none.
    public static IEnumerator UnZipFilesAsync(string strZipPath, string strOutPath, string password, bool overwrite, Action<float> progress, Action onComplete = null)
    {
        using (ZipArchive zip = ZipFile.OpenRead(strZipPath))
        {
            int count = 0;
            foreach (ZipArchiveEntry entry in zip.Entries)
            {
                // An entry name ending in '/' is a folder. A file entry also gets its folder
                // created, because an archive may leave out folder entries.
                string strPath = Path.Combine(strOutPath, entry.FullName);
                if (entry.FullName.EndsWith("/"))
                {
                    Directory.CreateDirectory(strPath);
                }
                else
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(strPath));
                    // With overwrite false, an existing file makes ExtractToFile throw
                    // IOException, which ends the coroutine.
                    entry.ExtractToFile(strPath, overwrite);
                }
                count++;
                if (progress != null)
                {
                    // For example, 3 of 4 entries reports 0.75. An empty archive reports no
                    // progress at all.
                    progress((float)count / zip.Entries.Count);
                }
                yield return null;
            }
        }
        // onComplete runs only after the archive has been closed.
        if (onComplete != null)
        {
            onComplete();
        }
    }

    public static string ByteToString(byte[] data)
    {
        return Encoding.UTF8.GetString(data);
    }

    public static byte[] StringToByte(string data)
    {
        return Encoding.UTF8.GetBytes(data);
    }
}
