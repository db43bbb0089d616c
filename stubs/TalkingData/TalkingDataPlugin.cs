// Stand-in for the TalkingData analytics SDK: no analytics service here, calls are logged to stderr
// and kept in Calls.
using System;
using System.Collections.Generic;

public enum TalkingDataAccountType
{
    ANONYMOUS,
    TYPE1,
}

public static class TalkingDataPlugin
{
    private static bool s_LogEnabled;

    /// <summary>The calls made so far, as "Method(args)".</summary>
    public static readonly List<string> Calls = new List<string>();

    public static void SetLogEnabled(bool enable)
    {
        s_LogEnabled = enable;
        Record("SetLogEnabled(" + enable + ")");
    }

    public static void SessionStarted(string appId, string channelId)
    {
        Record("SessionStarted(" + appId + ", " + channelId + ")");
        Log("session started appId=" + appId + " channel=" + channelId);
    }

    public static void SessionStoped()
    {
        Record("SessionStoped()");
        Log("session stopped");
    }

    public static void SetExceptionReportEnabled(bool enable)
    {
        Record("SetExceptionReportEnabled(" + enable + ")");
        Log("exception report " + (enable ? "on" : "off"));
    }

    public static void OnRegister(string accountId, TalkingDataAccountType type, string accountName)
    {
        Record("OnRegister(" + accountId + ", " + type + ", " + accountName + ")");
        Log("register " + accountId + " " + type + " " + accountName);
    }

    public static void OnLogin(string accountId, TalkingDataAccountType type, string accountName)
    {
        Record("OnLogin(" + accountId + ", " + type + ", " + accountName + ")");
        Log("login " + accountId + " " + type + " " + accountName);
    }

    private static void Record(string call)
    {
        lock (Calls)
        {
            Calls.Add(call);
        }
    }

    private static void Log(string text)
    {
        if (s_LogEnabled)
        {
            Console.Error.WriteLine("[TalkingData] " + text);
        }
    }
}
