using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

// Client of a local licence server: polls it for the licence and counts the failed polls.
public class LocalServer
{
    // Settings: the licence server's address and the time between polls.
    public static string URL = "http://127.0.0.1:27080/license";
    public static int PollMilliseconds = 1000;

    public bool m_CheckLocalServer;
    public int m_falseCount;

    bool m_bStandalone;
    LocalServerInfo m_info;
    CancellationTokenSource m_cancel;

    // Standalone: the launcher runs without a licence server, so nothing is polled.
    public void CheckLocalServer_StandaloneMode(bool standalone)
    {
        m_bStandalone = standalone;
    }

    public void OnStart()
    {
        if (m_bStandalone || m_cancel != null) return;
        m_cancel = new CancellationTokenSource();
        CancellationToken token = m_cancel.Token;
        Task.Run(async () =>
        {
            using (var client = new HttpClient())
            {
                while (!token.IsCancellationRequested)
                {
                    try
                    {
                        Receive(await client.GetStringAsync(URL, token));
                    }
                    catch
                    {
                        // A poll cut off by OnDisable is no failed check.
                        if (token.IsCancellationRequested) break;
                        m_CheckLocalServer = false;
                        m_falseCount++;
                    }
                    await Task.Delay(PollMilliseconds);
                }
            }
        });
    }

    public void OnDisable()
    {
        if (m_cancel != null) m_cancel.Cancel();
        m_cancel = null;
    }

    void Receive(string json)
    {
        m_info = JsonUtility.FromJson<LocalServerInfo>(json);
        m_CheckLocalServer = true;
        m_falseCount = 0;
    }

    // The last licence the server answered, or null.
    public LocalServerInfo Read()
    {
        return m_info;
    }
}
