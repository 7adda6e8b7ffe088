/*
 * Logs a line prefixed by the level. strFormat is used unformatted when no args are given, so its
 * braces survive.
 */
using UnityEngine;

public static class MLog
{
    public static void Log(LOG_LEVEL level, string strFormat, params object[] args)
    {
        Debug.Log(string.Format("[{0}] {1}", level, args.Length == 0 ? strFormat : string.Format(strFormat, args)));
    }
}
