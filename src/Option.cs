using System;
using System.Collections.Generic;

// One option of the option list (optionList.csv) with the user's state.
[Serializable]
public class Option
{
    public long option_id;
    public string option_name;
    public int option_category;
    public int default_value;   // 3: hidden; 2: hidden unless owned
    public int OptionValue;     // owned or enabled when > 0
    public int State;           // 2: excluded

    // The category is the thousands of the id: 1001 is a Map option, 7002 a Function option.
    public static OPTION_CATEGORY GetCategory(long option_id)
    {
        return (OPTION_CATEGORY)(option_id / 1000);
    }
}

[Serializable]
public class UserOptionListDataList
{
    public List<Option> ListCategortyOption = new List<Option>();
}

public class UserOptionListData
{
    public Dictionary<OPTION_CATEGORY, UserOptionListDataList> DicCategortyOption = new Dictionary<OPTION_CATEGORY, UserOptionListDataList>();
}

// The signed-in user, as the web server reports it and the account file keeps it.
[Serializable]
public class UserInfo
{
    public long userIDX;
    public string userID = string.Empty;
    public long expireTime;     // seconds since 1970 (UTC)
}

// The account file's second part.
[Serializable]
public class Addition_Option
{
    public bool bUSB;
    public string Password = string.Empty;
    public UsbOption_SUBCATEGORY UsbOption_SUBCATEGORY;
}

// The licence numbers read from the USB key.
[Serializable]
public class LicenseInfo
{
    public int MajNum;
    public int MinMum;
    public int SerialNum;
}

// The licence a local licence server answers.
[Serializable]
public class LocalServerInfo
{
    public string userId = string.Empty;
    public string password = string.Empty;
    public long expireTime;     // seconds since 1970 (UTC)
    public List<LocalServerOption> optionList = new List<LocalServerOption>();
}

[Serializable]
public class LocalServerOption
{
    public long optionId;
    public string optionName = string.Empty;
    public int status;
}

// A bundle's saved version: Key is its file name, Version the S3 key it came from.
[Serializable]
public class AssetVersionData
{
    public string Key;
    public string Version;
}

public static class SystemDefines
{
    // AutoLogin/autologin.json: with Login true the start signs in with ID and PW.
    [Serializable]
    public class AutoLogin
    {
        public bool Login;
        public string ID = string.Empty;
        public string PW = string.Empty;
    }
}
