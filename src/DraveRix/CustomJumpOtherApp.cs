/*
 * Implements the jump-to-another-app behaviour by handing the app URL and download URL to the
 * native UI plugin.
 */
using ZenbeRio;

using UnityEngine;

namespace DraveRix
{
    public class CustomJumpOtherApp : AbstractJumpOtherAppBehaviour
    {
        /// <summary>
        /// Jump to other app.
        /// </summary>
        public override void JumpOtherApp(string appURL, string downloadURL)
        {
            NativeUIPlugin.OpenOtherApp(appURL, downloadURL);
        }
    }
}
