/*
 * A countdown dialog. SetParam fills the title and message and starts the timer at fTime. Each
 * frame, Update lowers the timer, shows the whole seconds left, and quits the application once the
 * timer drops below zero.
 */
using UnityEngine;
using UnityEngine.UI;

// Warns that no licence is found and ends the launcher when the seconds run out.
public class DlgWarningKeyLock : Dialog
{
    public class WarningParam : Dialog.Param
    {
        public string strTitle;
        public string strMessage;
        public float fTime;

        public WarningParam(string _strTitle, string _strMessage, float _fTime)
        {
            strTitle = _strTitle;
            strMessage = _strMessage;
            fTime = _fTime;
        }
    }

    public Text m_txtTitle;
    public Text m_txtMessage;
    public Text m_txtTime;

    /// <summary>
    /// A negative value means no countdown, so Update does nothing until SetParam gives a time.
    /// </summary>
    float m_fTime = -1f;

    public override void SetParam(Param _param)
    {
        base.SetParam(_param);
        WarningParam param = (WarningParam)_param;
        m_txtTitle.text = param.strTitle;
        m_txtMessage.text = param.strMessage;
        m_fTime = param.fTime;
        // The (int) cast truncates toward zero: 4.7 shows 4, and 0.3 shows 0.
        m_txtTime.text = ((int)m_fTime).ToString();
    }

    protected override void Update()
    {
        base.Update();
        if (m_fTime < 0f) return;

        m_fTime -= Time.deltaTime;
        m_txtTime.text = ((int)m_fTime).ToString();
        if (m_fTime < 0f)
        {
            Application.Quit();
        }
    }
}
