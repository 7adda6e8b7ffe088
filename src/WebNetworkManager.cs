/*
 * Gives the web server's base URL: GetServerURL maps serverRoot to one of the URL fields, and all
 * of these are scene values.
 */
using UnityEngine;

// Which web server the launcher talks to (scene values).
public class WebNetworkManager : Single.MonoSingleton<WebNetworkManager>
{
    public enum ServerRoot { DevServer, CustomServer, ServiceServer, BetaServer }

    public ServerRoot serverRoot = ServerRoot.ServiceServer;
    public bool m_loaclServer;      // the web server is on the local network
    public string m_strDevServerURL = "https://dev-api.example/";
    public string m_strServiceServerURL = "https://api.example/";
    public string m_strBetaServerURL = "https://beta-api.example/";
    public string m_strCustomServerURL = "http://127.0.0.1:8080/";   // setting

    public string GetServerURL()
    {
        switch (serverRoot)
        {
            case ServerRoot.DevServer: return m_strDevServerURL;
            case ServerRoot.BetaServer: return m_strBetaServerURL;
            case ServerRoot.CustomServer: return m_strCustomServerURL;
            // ServiceServer and any serverRoot number outside the enum both land here, so the
            // service URL is the fallback.
            default: return m_strServiceServerURL;
        }
    }
}
