/*
 * Copies each rendered camera image to the output unchanged, then hands the source texture to
 * PostEvent when set, ignoring its bool result.
 */
using System;
using UnityEngine;

namespace DraveRix
{
    /// <summary>
    /// 相机特效投射器
    /// </summary>
    public class CameraEffectPoster : MonoBehaviour
    {
        public Func<RenderTexture, bool> PostEvent;

        void OnRenderImage(RenderTexture src, RenderTexture dest)
        {
            Graphics.Blit(src, dest);

            if (src != null && PostEvent != null)
                PostEvent(src);

        }
    }
}
