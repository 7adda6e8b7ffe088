using System;
using System.Collections.Generic;

// The messages between the launcher and its web server (JSON through UnityWebRequest).
namespace WebMsg
{
    public enum WEB_LOGIC_ERROR_TYPE
    {
        SUCCESS,
        INVALID_ID_PW,
        SUBSCRIBE_EXPIRE,
        LICENSE_DENIED,
    }

    [Serializable]
    public class ReqLogin
    {
        public string id;
        public string pw;
    }

    // The answer to every request: result, and what the request asked for.
    [Serializable]
    public class ResWeb
    {
        public string result;
        public UserInfo userInfo;
        public List<Option> optionList = new List<Option>();
        public List<string> versionList = new List<string>();
    }

    [Serializable]
    public class ReqVersion
    {
        public string userIDX;
    }

    [Serializable]
    public class ReqSimulatorStart
    {
        public long userIDX;
        public string version;
    }
}
