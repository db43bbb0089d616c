// Stand-in for the Umeng analytics SDK: no analytics service here, calls are logged to stderr.
using System;

namespace Umeng
{
    public static class Analytics
    {
        public static void StartWithAppKeyAndChannelId(string appKey, string channelId)
        {
            Console.Error.WriteLine("[Umeng] start appKey=" + appKey + " channel=" + channelId);
        }
    }
}
