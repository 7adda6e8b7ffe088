/*
 * Keeps one dialog per UI_TYPE. The dialog is created on its first open as a new GameObject
 * carrying the component type from DialogTypes; after that it is shown and hidden by toggling its
 * object, never destroyed. UiRefresh and UiSetParam reach a dialog only while it is active, so
 * updates meant for a closed or never-opened dialog are dropped.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// Opens and closes the launcher's dialogs by UI_TYPE; opens the sign-in dialog when it starts.
public class MainUIManager : Single.MonoSingleton<MainUIManager>
{
    /// <summary>
    /// A UI_TYPE missing from this map makes its first UIOpen throw KeyNotFoundException.
    /// NEWLAUNCHERDOWN gets the plain Dialog base class.
    /// </summary>
    static readonly Dictionary<UI_TYPE, Type> DialogTypes = new Dictionary<UI_TYPE, Type>
    {
        { UI_TYPE.MAIN, typeof(UIMain) },
        { UI_TYPE.SIMULATOR, typeof(UISimulator) },
        { UI_TYPE.ASSETBUNDLEDOWN, typeof(UIAssetBundleDownload) },
        { UI_TYPE.WARNINGKEYLOK, typeof(DlgWarningKeyLock) },
        { UI_TYPE.NEWLAUNCHERDOWN, typeof(Dialog) },
    };

    public UI_VIEW uI_VIEW = UI_VIEW.Expansion;
    public Text m_txtNotice;
    public int m_nScreenWidth;
    public int m_nScreenHeight;

    Dictionary<UI_TYPE, Dialog> m_dicDialog = new Dictionary<UI_TYPE, Dialog>();

    void Start()
    {
        UIOpen(UI_TYPE.MAIN);
    }

    public void ScreenResolution(int Height, int Width)
    {
        m_nScreenHeight = Height;
        m_nScreenWidth = Width;
    }

    public Dialog UIOpen(UI_TYPE type, Dialog.Param param = null)
    {
        Dialog dialog;
        if (m_dicDialog.TryGetValue(type, out dialog))
        {
            dialog.gameObject.SetActive(true);
        }
        else
        {
            dialog = (Dialog)new GameObject(type.ToString()).AddComponent(DialogTypes[type]);
            m_dicDialog.Add(type, dialog);
        }
        Debug.Log(string.Format("[MainUIManager] UIOpen {0}", type));
        // A null param leaves the dialog's earlier param in place, so reopening it without one
        // keeps what it had.
        if (param != null)
        {
            dialog.SetParam(param);
        }
        return dialog;
    }

    public void UIClose(UI_TYPE type)
    {
        Dialog dialog;
        if (m_dicDialog.TryGetValue(type, out dialog))
        {
            dialog.gameObject.SetActive(false);
            Debug.Log(string.Format("[MainUIManager] UIClose {0}", type));
        }
    }

    public bool UIOpenChecked(UI_TYPE type)
    {
        Dialog dialog;
        // Checks activeSelf, the dialog's own flag, not whether its parents are active.
        return m_dicDialog.TryGetValue(type, out dialog) && dialog.gameObject.activeSelf;
    }

    public void UiRefresh(UI_TYPE type)
    {
        if (UIOpenChecked(type))
        {
            m_dicDialog[type].Refresh();
        }
    }

    public void UiSetParam(UI_TYPE type, Dialog.Param param)
    {
        if (UIOpenChecked(type))
        {
            m_dicDialog[type].SetParam(param);
        }
    }

    public void NoticeAlarm(string strMessage)
    {
        m_txtNotice.text = strMessage;
        Debug.Log("[Notice] " + strMessage);
    }
}
