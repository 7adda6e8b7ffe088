using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public static class CommonFunc
{
    // Free space of the data folder's drive, in MB.
    public static long GetDriveFreeSize()
    {
        return new DriveInfo(Path.GetFullPath(Application.dataPath)).AvailableFreeSpace / 1000000;
    }

    // AES with a key derived from strKey; a random IV leads the Base64 text.
    public static string EncryptString(string strPlain, string strKey)
    {
        using (Aes aes = Aes.Create())
        {
            aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(strKey));
            byte[] cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(strPlain), aes.IV);
            byte[] data = new byte[aes.IV.Length + cipher.Length];
            aes.IV.CopyTo(data, 0);
            cipher.CopyTo(data, aes.IV.Length);
            return Convert.ToBase64String(data);
        }
    }

    public static string DecryptString(string strCipher, string strKey)
    {
        byte[] data = Convert.FromBase64String(strCipher);
        using (Aes aes = Aes.Create())
        {
            aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(strKey));
            return Encoding.UTF8.GetString(aes.DecryptCbc(data.AsSpan(16), data.AsSpan(0, 16)));
        }
    }

    // A key's licence tier is its minor number; an unknown number grants no tier.
    public static UsbOption_SUBCATEGORY GetUSBLicense(int majNum, int minNum)
    {
        return Enum.IsDefined(typeof(UsbOption_SUBCATEGORY), minNum) ? (UsbOption_SUBCATEGORY)minNum : UsbOption_SUBCATEGORY.NONE;
    }
}
