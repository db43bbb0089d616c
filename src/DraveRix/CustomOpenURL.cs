/*
 * Opens a given URL in the native plugin's in-app browser.
 */
using ZenbeRio;

using UnityEngine;

namespace DraveRix
{
    public class CustomOpenURL : AbstractOpenUrlBehaviour
    {
        public override void OpenURL(string url)
        {
            NativeUIPlugin.OpenInAppBrowser(url);
        }
    }
}
