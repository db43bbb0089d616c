/*
 * Applies an animated Gaussian blur to the attached camera's image when the native side asks for
 * it. Native open and close events start a coroutine that steps blurLevel between 0 and 8. Each
 * frame, OnRenderImage reads blurLevel as the number of blur iterations, using BlurSize as an
 * on/off switch. The blur coroutines and the render callback share only these two fields. The
 * material is rebuilt on every enable and destroyed on disable.
 */
using System.Collections;
using UnityEngine;

namespace DraveRix
{
    [RequireComponent(typeof(Camera))]
    public class CameraBlur : MonoBehaviour
    {
        public Shader GaussianBlurShader;
        private Material material;
        /// <summary>
        /// Zero means no blur at all, whatever blurLevel holds; ClearToBlur sets it to 1 and
        /// BlurToClear resets it to 0 only after the level reaches 0. It is also the base of the
        /// per-pass shader blur size.
        /// </summary>
        private float BlurSize = 0;
        /// <summary>
        /// Number of two-pass blur iterations applied per frame, stepped between 0 and 8 by the
        /// coroutines.
        /// </summary>
        public int blurLevel = 0;

        public static CameraBlur Instance { get; private set; }

        void OnEnable()
        {
            // The first enabled instance keeps the static slot; later ones do not replace it.
            if (!Instance) Instance = this;
            if (GaussianBlurShader == null)
            {
                GaussianBlurShader = Shader.Find("DraveRix/GaussianBlur");
            }
            // A new material is made on each enable because OnDisable destroys the previous one.
            material = new Material(GaussianBlurShader);
        }

        void Start()
        {
            NativeMessageReceiver.OpenCameraBlurEvent += EnableBlur;
            NativeMessageReceiver.CloseCameraBlurEvent += DisableBlur;
        }

        private void EnableBlur(object o, System.EventArgs e)
        {
            // Stopping the running transition first keeps only one coroutine writing blurLevel;
            // the new one restarts from its own fixed start value rather than the current level.
            StopAllCoroutines();
            StartCoroutine(ClearToBlur());
        }

        private void DisableBlur(object o, System.EventArgs e)
        {
            StopAllCoroutines();
            StartCoroutine(BlurToClear());
        }

        /// <summary>
        /// Steps the level from 8 down to 0, one step every 0.05 s (about 0.4 s in all), then
        /// switches the blur off after one more frame.
        /// </summary>
        IEnumerator BlurToClear()
        {
            int size = 0;

            blurLevel = 8;
            yield return 0;
            while (blurLevel > size)
            {
                blurLevel--;
                yield return new WaitForSeconds(0.05f);
            }
            blurLevel = size;
            yield return 0;
            BlurSize = 0;
        }

        /// <summary>
        /// Turns the blur on at once, then raises the level from 0 to 8 at one step every 0.05 s.
        /// </summary>
        IEnumerator ClearToBlur()
        {
            BlurSize = 1;
            int size = 8;
            blurLevel = 0;
            yield return 0;
            while(blurLevel < size)
            {
                blurLevel++;
                yield return new WaitForSeconds(0.05f);
            }
            blurLevel = size;
        }

        void OnRenderImage(RenderTexture sourceTexture, RenderTexture destTexture)
        {
            if (BlurSize != 0 && GaussianBlurShader != null)
            {
                // Blurs at half resolution; for example, a 1920x1080 source uses 960x540 temporary
                // buffers.
                int rtW = sourceTexture.width / 2;
                int rtH = sourceTexture.height / 2;

                RenderTexture buffer0 = RenderTexture.GetTemporary(rtW, rtH, 0, sourceTexture.format);
                buffer0.filterMode = FilterMode.Bilinear;
                Graphics.Blit(sourceTexture, buffer0);

                // Each iteration runs shader pass 0 and then pass 1, releasing the previous buffer
                // each time. With BlurSize 1, the _blurSize values are 1, 2, 3… For example,
                // blurLevel 3 gives sizes 1, 2 and 3 across six blits.
                for (int i = 0; i < blurLevel; i++)
                {
                    float iterationOffset = (i * 1.0f);

                    material.SetFloat("_blurSize", BlurSize + iterationOffset);

                    RenderTexture buffer1 = RenderTexture.GetTemporary(rtW, rtH, 0, sourceTexture.format);
                    buffer1.filterMode = FilterMode.Bilinear;
                    Graphics.Blit(buffer0, buffer1, material, 0);
                    RenderTexture.ReleaseTemporary(buffer0);
                    buffer0 = buffer1;

                    buffer1 = RenderTexture.GetTemporary(rtW, rtH, 0, sourceTexture.format);
                    buffer1.filterMode = FilterMode.Bilinear;
                    Graphics.Blit(buffer0, buffer1, material, 1);
                    RenderTexture.ReleaseTemporary(buffer0);
                    buffer0 = buffer1;
                }
                Graphics.Blit(buffer0, destTexture);
                RenderTexture.ReleaseTemporary(buffer0);
            }
            else
            {
                // Plain copy while the blur is off.
                Graphics.Blit(sourceTexture, destTexture);
            }
        }

        void OnDisable()
        {
            if (material != null)
            {
                DestroyImmediate(material);
            }
        }

        void OnDestroy()
        {
            NativeMessageReceiver.OpenCameraBlurEvent -= EnableBlur;
            NativeMessageReceiver.CloseCameraBlurEvent -= DisableBlur;
        }
    }
}
