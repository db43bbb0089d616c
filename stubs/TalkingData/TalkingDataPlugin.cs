// Stand-in for the TalkingData analytics SDK: no analytics service here, calls are logged to stderr.
using System;

public enum TalkingDataAccountType
{
    ANONYMOUS,
    TYPE1,
}

public static class TalkingDataPlugin
{
    private static bool s_LogEnabled;

    public static void SetLogEnabled(bool enable)
    {
        s_LogEnabled = enable;
    }

    public static void SessionStarted(string appId, string channelId)
    {
        Log("session started appId=" + appId + " channel=" + channelId);
    }

    public static void SessionStoped()
    {
        Log("session stopped");
    }

    public static void SetExceptionReportEnabled(bool enable)
    {
        Log("exception report " + (enable ? "on" : "off"));
    }

    public static void OnRegister(string accountId, TalkingDataAccountType type, string accountName)
    {
        Log("register " + accountId + " " + type + " " + accountName);
    }

    public static void OnLogin(string accountId, TalkingDataAccountType type, string accountName)
    {
        Log("login " + accountId + " " + type + " " + accountName);
    }

    private static void Log(string text)
    {
        if (s_LogEnabled)
        {
            Console.Error.WriteLine("[TalkingData] " + text);
        }
    }
}
