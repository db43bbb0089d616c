using UnityEngine;

namespace ZenbeRio
{
    /// <summary>
    /// Renders the area between four world corners into a texture, once (Capture) or every frame
    /// (between StartSync and StopSync), for a bundle's MarkerPicker.
    /// </summary>
    public interface IMarkerPick
    {
        Texture Tex { get; }
        RenderTexture RenderTex { get; }

        Vector3 LeftTop { set; }
        Vector3 RightTop { set; }
        Vector3 LeftBottom { set; }
        Vector3 RightBottom { set; }

        bool IsValid { get; }

        void CaptureImpl();
        void StartSyncImpl();
        void StopSyncImpl();
    }
}
