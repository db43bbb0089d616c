/*
 * Shows and hides the native UI layer by forwarding each request to the native UI plugin.
 */
using ZenbeRio;

namespace DraveRix
{
    public class CustomUIController : AbstractCustomUIBehaviour    
    {
        public override void HideUI()
        {
            NativeUIPlugin.HideNativeUI();
        }

        public override void ShowUI()
        {
            NativeUIPlugin.ShowNativeUI();
        }
    }
}
