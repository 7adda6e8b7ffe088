using UnityEngine;

// A dialog that MainUIManager opens by UI_TYPE; the param it is opened with comes through SetParam.
public class Dialog : MonoBehaviour
{
    public class Param { }

    protected Param m_param;

    protected virtual void Awake()
    {
        Initialize();
    }

    // The engine's frame message; dialogs that poll override it.
    protected virtual void Update() { }

    public virtual void Refresh()
    {
        Debug.Log(string.Format("[{0}] Refresh", GetType().Name));
    }

    public virtual void SetParam(Param _param)
    {
        m_param = _param;
    }

    public virtual void Initialize()
    {
        m_param = null;
    }
}
