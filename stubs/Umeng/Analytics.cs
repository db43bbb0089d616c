// Stand-in for the Umeng analytics SDK: no analytics service here, calls are logged to stderr and
// kept in Calls.
using System;
using System.Collections.Generic;

namespace Umeng
{
    public static class Analytics
    {
        /// <summary>The calls made so far, as "Method(args)".</summary>
        public static readonly List<string> Calls = new List<string>();

        public static void StartWithAppKeyAndChannelId(string appKey, string channelId)
        {
            lock (Calls)
            {
                Calls.Add("StartWithAppKeyAndChannelId(" + appKey + ", " + channelId + ")");
            }
            Console.Error.WriteLine("[Umeng] start appKey=" + appKey + " channel=" + channelId);
        }
    }
}
