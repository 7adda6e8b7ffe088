/*
 * Sends each request as a JSON POST to the web server's URL plus an API name. Every request goes
 * through the Request coroutine, which counts a transport error or any result other than SUCCESS
 * as a failure: it shows the error in the notice text and calls the optional failure action. A
 * successful login stores the user, records the credentials, copies each option's state into
 * LauncherManager, and switches from the main screen to the simulator screen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using WebMsg;

// The launcher's client of its own web server (WebNetworkManager gives the address).
public class NetworkManager : Single.MonoSingleton<NetworkManager>
{
    public static NetworkManager Instance { get { return instance; } }

    public UserInfo userInfo;

    public void RequestLogin(string id, string pw)
    {
        StartCoroutine(Request("login", new ReqLogin { id = id, pw = pw }, (res) =>
        {
            userInfo = res.userInfo;
            LauncherManager.instance.SetIDPW(id, pw);
            UserOptionListDataList list;
            foreach (Option option in res.optionList)
            {
                // The category is the option id's thousands. An option whose category has no list
                // is still passed to SetOption.
                if (LauncherManager.instance.m_userOptionListData.DicCategortyOption.TryGetValue(Option.GetCategory(option.option_id), out list))
                {
                    list.ListCategortyOption.FindAll(x => x.option_id == option.option_id).ForEach(x => x.State = option.State);
                }
                LauncherManager.instance.SetOption(option.option_id, option.State);
            }
            MainUIManager.instance.UIClose(UI_TYPE.MAIN);
            MainUIManager.instance.UIOpen(UI_TYPE.SIMULATOR);
        }));
    }

    // The versions the server presets for the user select the scenario runner builds.
    public void VersionPresetTest(string userIdx)
    {
        // The version strings go to S3Loader, and the simulator screen is redrawn only if it is
        // open.
        StartCoroutine(Request("versions", new ReqVersion { userIDX = userIdx }, (res) =>
        {
            S3Loader.instance.FindVersion(res.versionList);
            MainUIManager.instance.UiRefresh(UI_TYPE.SIMULATOR);
        }));
    }

    // The server's yes starts the build; a refusal shows the simulator as not running.
    public void RequestSimulatorStart(string version)
    {
        // userInfo is set only by a successful login, so this request needs a prior login.
        var req = new ReqSimulatorStart { userIDX = userInfo.userIDX, version = version };
        StartCoroutine(Request("simulator/start", req, (res) =>
        {
            LauncherManager.instance.SimulatorStart(version);
        }, () =>
        {
            MainUIManager.instance.UiSetParam(UI_TYPE.SIMULATOR, new UISimulator.SimulatorParam_PlaySimulator(false));
        }));
    }

    IEnumerator Request(string strApi, object req, Action<ResWeb> success, Action failure = null)
    {
        UnityWebRequest www = UnityWebRequest.Post(WebNetworkManager.instance.GetServerURL() + strApi, JsonUtility.ToJson(req), "application/json");
        yield return www.SendWebRequest();

        ResWeb res = null;
        string error = www.error;
        if (string.IsNullOrEmpty(error))
        {
            res = JsonUtility.FromJson<ResWeb>(www.downloadHandler.text);
            // A request that succeeds over HTTP can still fail. For example, result
            // "INVALID_ID_PW" becomes the error shown.
            if (res.result != WEB_LOGIC_ERROR_TYPE.SUCCESS.ToString()) error = res.result;
        }

        if (string.IsNullOrEmpty(error))
        {
            success(res);
        }
        else
        {
            MainUIManager.instance.NoticeAlarm(string.Format("Receive Error : {0}", error));
            // Login and version requests pass no failure action, so only the notice reports their
            // failure.
            if (failure != null) failure();
        }
    }
}
