/*
 * A login dialog that offers three ways in: an ID and password form, a USB key, or a local server.
 * Awake wires the sign-in and sign-up buttons, initializes LauncherManager, shows the ID/password
 * form and places the pages for the current UI view. SetParam then switches mode. The USB and
 * local-server modes show the USB page and start a coroutine that waits, polls LauncherManager
 * each frame until its check passes, and then proceeds depending on the internet connection.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

using System;
using WebMsg;


public class UIMain : Dialog
{
    public class MainParam : Dialog.Param
    {
        public LOGIN_STATETYPE type;

        public MainParam(LOGIN_STATETYPE _type)
        {
            type = _type;
        }
    }

    [SerializeField] Image m_imgLogo;
    [SerializeField] Image m_TitleimgLogo;

    [SerializeField] Text m_txtVersion;

    [SerializeField] GameObject m_SignBG;

    [SerializeField] GameObject m_goUSBPage;
    [SerializeField] GameObject m_goLoginPage;

    [SerializeField] GameObject m_goLoginSignInPage;
    [SerializeField] GameObject m_goLoginSignUpPage;
    [SerializeField] SolvotixUIButton m_btnLoginSignIn;
    [SerializeField] SolvotixUIButton m_btnLoginSignUp;

    [SerializeField] SolvotixUIInputField m_inputFieldID;
    [SerializeField] SolvotixUIInputField m_inputFieldPW;

    [SerializeField] GameObject m_goStage;

    private MainParam m_mainParam;
    /// <summary>
    /// Page position used in the expanded view; the reduced view places both pages at the origin
    /// instead.
    /// </summary>
    [SerializeField] private Vector3 m_vPagePos = Vector3.zero;


    protected override void Awake()
	{
        base.Awake();

        m_btnLoginSignIn.onClick.AddListener(() =>
        {
            OnClickSignIn();
        });
        m_btnLoginSignUp.onClick.AddListener(() =>
        {
            OnClickSignUp();
        });

        // LauncherManager is initialized before IDPWSet writes its login state.
        LauncherManager.instance.Initialize();

        // The dialog starts in ID/password mode until SetParam picks another.
        IDPWSet();

        Debug.Log("[UIMain] Initialize");

        m_txtVersion.text = Application.version;

        Vector3 pagePos = m_vPagePos;
        switch (MainUIManager.instance.uI_VIEW)
        {
            case UI_VIEW.Reduction:
                {
                    pagePos = Vector3.zero;

                    m_SignBG.SetActive(false);
                    m_imgLogo.gameObject.SetActive(false);
                    m_TitleimgLogo.gameObject.SetActive(true);
                    m_TitleimgLogo.SetNativeSize();
                }
                break;
            case UI_VIEW.Expansion:
                {
                    m_SignBG.SetActive(true);
                    m_imgLogo.gameObject.SetActive(true);
                    m_TitleimgLogo.gameObject.SetActive(false);
                }
                break;
            default: break;
        }       

        // Both pages share one position, so switching between sign-in and sign-up does not move
        // the form.
        m_goLoginSignInPage.transform.localPosition = pagePos;
        m_goLoginSignUpPage.transform.localPosition = pagePos;

        m_goStage.SetActive(false);
    }

    public override void Refresh()
	{
		base.Refresh();

		// A refresh always returns to the sign-in page.
		OnClickSignIn();
	}

	public override void SetParam(Param _param)
	{
        base.SetParam(_param);

        // A null parameter leaves the current mode unchanged after the base handling.
        if (_param == null)
        {
            return;
        }
        MainParam mainParam = (MainParam)_param;
        MLog.Log(LOG_LEVEL.LEVEL1, "Type of param: "+mainParam.type.ToString());

        //If Re-Initialize USB login in
        if(mainParam.type == LOGIN_STATETYPE.LOGIN_USB
            && this.m_mainParam is MainParam
            && this.m_mainParam.type == LOGIN_STATETYPE.LOGIN_USB)
        {
            // Ignoring a repeated USB parameter keeps a second KeylokUsbCheck coroutine from
            // starting.
            return;
        }

        this.m_mainParam = mainParam;

        if (this.m_mainParam.type == LOGIN_STATETYPE.LOGIN_USB)
        {
            UsbSet();
        }
        else if(this.m_mainParam.type == LOGIN_STATETYPE.LOGIN_LOCALSERVER)
        {
            LocalServerSet();
        }
        else
        {
            // Any type other than USB or local server falls back to the ID/password form.
            IDPWSet();
        }
    }

    private void UsbSet()
    {
        LauncherManager.instance.LOGIN_STATE = LOGIN_STATETYPE.LOGIN_USB;

        m_goUSBPage.SetActive(true);
        m_goLoginPage.SetActive(false);

        StartCoroutine(KeylokUsbCheck());
    }

    private void LocalServerSet()
    {
        LauncherManager.instance.LOGIN_STATE = LOGIN_STATETYPE.LOGIN_LOCALSERVER;

        // The local-server mode reuses the USB page as its waiting screen.
        m_goUSBPage.SetActive(true);
        m_goLoginPage.SetActive(false);

        StartCoroutine(LocalServerCheck());
    }

    System.Collections.IEnumerator KeylokUsbCheck()
    {
        // Waits 1.5 s first, then checks once per frame.
        yield return new WaitForSeconds(1.5f);
        //KeyLock 체크해주기
        while (!LauncherManager.instance.GetKeylokCheck())
        {
            yield return null;
        }

        if (LauncherManager.CheckForInternetConnection())
        {
            var keylok = LauncherManager.instance.m_keylokDriverWrapper;
            var lcsInfo = keylok.LcsInfo;
            // Online, the login name is built from the key's serial number, e.g. serial 1234 gives
            // "simusb_1234".
            var userName = string.Format("simusb_{0}", lcsInfo.SerialNum);
            NetworkManager.Instance.RequestLogin(userName, "<GUEST_PASSWORD>");
        }
        else
        {
            // Without an internet connection no login request is sent; KeylokUsbDataRead is called
            // instead.
            LauncherManager.instance.KeylokUsbDataRead();
        }
    }

    System.Collections.IEnumerator LocalServerCheck()
    {
        yield return new WaitForSeconds(1.5f);
        while (!LauncherManager.instance.GetLocalServerCheck())
        {
            yield return null;
        }

        // 인터넷 연결 확인
        if (LauncherManager.CheckForInternetConnection())
        {
            // The flag passes whether an internet connection was found.
            LauncherManager.instance.ReadLocalServerInfo(true);
        }
        else
        {
            LauncherManager.instance.ReadLocalServerInfo(false);
        }
    }

    protected override void Update()
    {
        // Return submits the form only when both fields are non-empty, and this check runs every
        // frame whatever page is visible.
        if (Input.GetKeyDown(KeyCode.Return))
        {
            string id = m_inputFieldID.text;
            string pw = m_inputFieldPW.text;

            if (!string.IsNullOrEmpty(id) && !string.IsNullOrEmpty(pw))
                NetworkManager.Instance.RequestLogin(id, pw);
        }

        base.Update();
    }

    void IDPWSet()
	{
        LauncherManager.instance.LOGIN_STATE = LOGIN_STATETYPE.LOGIN_IDCHECK;

        m_goUSBPage.SetActive(false);
        m_goLoginPage.SetActive(true);

		m_goLoginSignInPage.SetActive(true);
		m_goLoginSignUpPage.SetActive(false);
	}

	public override void Initialize()
	{
		base.Initialize();
	}

	/// <summary>
	/// After either handler, exactly one of the sign-in and sign-up pages is active.
	/// </summary>
	private void OnClickSignIn()
	{
		m_goLoginSignInPage.SetActive(true);
		m_goLoginSignUpPage.SetActive(false);
	}

	private void OnClickSignUp()
	{
		m_goLoginSignInPage.SetActive(false);
		m_goLoginSignUpPage.SetActive(true);
	}
}
