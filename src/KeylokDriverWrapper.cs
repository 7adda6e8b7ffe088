using Keylok;
using UnityEngine;

// Polls the USB licence key through its driver each frame and counts the failed checks.
public class KeylokDriverWrapper : MonoBehaviour
{
    public LicenseInfo LcsInfo;

    bool m_bKeyCheck;
    int m_nFalseCount;

    void Update()
    {
        int majNum, minNum, serialNum;
        m_bKeyCheck = KeylokDriver.ReadKey(out majNum, out minNum, out serialNum);
        if (m_bKeyCheck)
        {
            LcsInfo = new LicenseInfo { MajNum = majNum, MinMum = minNum, SerialNum = serialNum };
            m_nFalseCount = 0;
        }
        else
        {
            m_nFalseCount++;
        }
    }

    public bool GetKeyCheckResult()
    {
        return m_bKeyCheck;
    }

    public int GetFalseCount()
    {
        return m_nFalseCount;
    }
}
