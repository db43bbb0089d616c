/*
 * Holds one RenderTexture built from a width and height, given either as integers or as a string
 * that a Utils helper splits into parts. Building a new texture first destroys the previous one.
 */
using UnityEngine;
using System;

namespace WelsaBex
{
    public class RuntimeRenderTexture:VeldeTorSerializeBaseV2
    {
        public RuntimeRenderTexture()
        {

        }

        public RenderTexture RenderTex { get; private set; }
        /// <summary>
        /// The same object as RenderTex, typed as Texture.
        /// </summary>
        public Texture Tex { get { return RenderTex; } }

        public void GenRenderTextureWithCommaSplit(string sizeString)
        {
            GenRenderTexture(Utils.SeperateArgsWithComma(sizeString));
        }

        public void GenRenderTextureWithColonSplit(string sizeString)
        {
            GenRenderTexture(Utils.SeperateArgsWithColon(sizeString));
        }

        public void GenRenderTextureWithAsteriskSplit(string sizeString)
        {
            GenRenderTexture(Utils.SeperateArgsWithAsterisk(sizeString));
        }

        private void GenRenderTexture(string[] sizeStr)
        {
            try
            {
                // Exactly two parts are needed, width then height. Any failure, including
                // int.Parse on non-numeric text, is only logged, and the existing texture is then
                // left as it was. Example: {"512","256"} gives a 512 by 256 texture.
                if (sizeStr == null || sizeStr.Length != 2)
                {
                    throw new Exception("Illegal args");
                }
                GenRenderTexture(int.Parse(sizeStr[0]), int.Parse(sizeStr[1]));
            }
            catch(Exception e)
            {
                Debug.LogError(e.ToString());
            }
        }

        public void GenRenderTexture(int width,int height)
        {
            DisposeOldRenderTexture();
            // 24 requests a 24-bit depth buffer.
            RenderTex = new RenderTexture(width, height, 24);
        }

       
        private void DisposeOldRenderTexture()
        {
            if (RenderTex != null)
            {
                // The true argument allows destruction even when the texture is an asset.
                GameObject.DestroyImmediate(RenderTex,true);
            }
        }

        private void OnDestroy()
        {
            DisposeOldRenderTexture();
        }
    }
}
