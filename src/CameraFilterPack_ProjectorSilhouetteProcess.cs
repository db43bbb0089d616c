/*
 * Applies a blur-style camera image effect: the frame is copied to a half-size texture, run
 * through shader pass 0 once, then through passes 1 and 2 for blurLevel rounds, and finally
 * stretched back into the destination. OnEnable creates the material that OnRenderImage drives and
 * OnDisable destroys it. Temporary textures are passed along as a chain, and each is released once
 * its successor has been written.
 */
using UnityEngine;


[RequireComponent(typeof(Camera))]
public class CameraFilterPack_ProjectorSilhouetteProcess : MonoBehaviour
{
    public Shader GaussianBlurShader;
    #region Variables
    private Material material;
    public float BlurSize = 1.0f;
    public int blurLevel = 4;
    [Range(0f, 1f)]
    public float Strength = 0.498f;
    [Range(0f, 1f)]
    public float FadeHandler = 0.02f;
    #endregion

#region Main Functions

    void OnEnable()
    {
        // A material needs a shader; with the shader unset OnRenderImage copies the image through.
        if (GaussianBlurShader != null)
        {
            material = new Material(GaussianBlurShader);
        }
    }

    // Called by camera to apply image effect
    void OnRenderImage(RenderTexture sourceTexture, RenderTexture destTexture)
    {
        // A BlurSize of exactly zero also turns the effect off and passes the frame through
        // unchanged.
        if (BlurSize != 0 && GaussianBlurShader != null)
        {
            // Integer halving, so a 1920x1080 source gives 960x540 targets and every pass touches
            // a quarter of the pixels.
            int rtW = sourceTexture.width / 2;
            int rtH = sourceTexture.height / 2;

            RenderTexture RTdest = RenderTexture.GetTemporary(rtW, rtH, 0, sourceTexture.format);
            RTdest.filterMode = FilterMode.Bilinear;
            Graphics.Blit(sourceTexture, RTdest);

            material.SetFloat("_Strength", Strength);

            //progressif start
            // downsample
            RenderTexture RTsource = RenderTexture.GetTemporary(rtW, rtH, 0, sourceTexture.format);
            RTsource.filterMode = FilterMode.Bilinear;
            Graphics.Blit(RTdest, RTsource, material, 0);
            RenderTexture.ReleaseTemporary(RTdest);
            RTdest = RTsource;

            // With blurLevel zero or negative the loop is skipped and only the pass-0 result
            // reaches the screen.
            for (int i = 0; i < blurLevel; i++)
            {
                float iterationOffs = (i * 1.0f);
                // The radius grows by one each round: BlurSize 1 with blurLevel 4 gives 1, 2, 3
                // and 4.
                material.SetFloat("_blurSize", BlurSize + iterationOffs);
                material.SetFloat("_Top", FadeHandler);

                RTsource = RenderTexture.GetTemporary(rtW, rtH, 0, sourceTexture.format);
                RTsource.filterMode = FilterMode.Bilinear;
                Graphics.Blit(RTdest, RTsource, material, 1);
                // Freeing the read texture right after each blit keeps at most two temporaries
                // alive at once.
                RenderTexture.ReleaseTemporary(RTdest);
                RTdest = RTsource;

                // vertical blur
                RTsource = RenderTexture.GetTemporary(rtW, rtH, 0, sourceTexture.format);
                RTsource.filterMode = FilterMode.Bilinear;
                Graphics.Blit(RTdest, RTsource, material, 2);
                RenderTexture.ReleaseTemporary(RTdest);
                RTdest = RTsource;
                // released when out of loop

            }
         
          
            // The bilinear blit scales the half-size result back up to the destination size.
            Graphics.Blit(RTdest, destTexture);
            RenderTexture.ReleaseTemporary(RTdest);
        }
        else
        {
            Graphics.Blit(sourceTexture, destTexture);
        }
    }
    #endregion

    void OnDisable()
    {
        // The material is null when no shader was assigned at enable time.
        if (material != null)
            DestroyImmediate(material);
    }
}
