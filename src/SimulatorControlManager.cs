/*
 * Holds one ControlState and sends it as a UTF-8 JSON datagram to the controller's host and port.
 * The UdpClient is opened in Awake and closed by Release. SetStatus sends only when the status
 * changes, while SetControlState only records stage, command and result, which go out with the
 * next send.
 */
using System;
using System.Net.Sockets;
using System.Text;
using UnityEngine;

// Reports the launcher's status and control state to the controller (UDP, JSON).
public class SimulatorControlManager : Single.MonoSingleton<SimulatorControlManager>
{
    [Serializable]
    public class ControlState
    {
        public string platform;
        public string status;
        public string stage;
        public string command;
        public string result;
    }

    // Settings: the controller's address.
    public string m_strControllerHost = "127.0.0.1";
    /// <summary>
    /// The port is read at every send, so changing it after Awake applies from the next send on.
    /// </summary>
    public int m_nControllerPort = 27090;

    public PLATFORM m_ePLATFORM_TYPE;
    public ControlState m_state = new ControlState();

    UdpClient m_client;

    void Awake()
    {
        Initialize();
    }

    public override void Initialize()
    {
        base.Initialize();
        // An existing client is reused when Initialize runs again, and the state is sent at once.
        if (m_client == null) m_client = new UdpClient();
        SendControlState();
    }

    public override void Release()
    {
        if (m_client != null) m_client.Close();
        m_client = null;
        base.Release();
    }

    public void SetStatus(string strStatus)
    {
        // Setting the same status twice sends only one datagram.
        bool changed = m_state.status != strStatus;
        m_state.status = strStatus;
        if (changed) SendControlState();
    }

    public void SetControlState(LAUNCHER_STAGE stage, string strCommand, CONTROL_RESULT result)
    {
        m_state.stage = stage.ToString();
        m_state.command = strCommand;
        m_state.result = result.ToString();
    }

    // Sent only while the connection is held; nothing answers.
    public void SendControlState()
    {
        if (m_client == null) return;
        m_state.platform = m_ePLATFORM_TYPE.ToString();
        byte[] data = Encoding.UTF8.GetBytes(JsonUtility.ToJson(m_state));
        try
        {
            m_client.Send(data, data.Length, m_strControllerHost, m_nControllerPort);
        }
        catch (SocketException e)
        {
            // A send failure is only logged. The state stays as it is and goes out with the next
            // send.
            Debug.Log("[SimulatorControlManager] " + e.Message);
        }
    }
}
