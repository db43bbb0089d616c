/*
 * Shows an image node as a textured quad. Init takes the first file of the node's "template"
 * resource, requests its texture from the shared texture manager and waits until OnImageReady
 * clears isPreparing. On success the callback adds a quad mesh sized from the texture's width and
 * height and a new material holding the texture; on failure the node is left without a renderer.
 * OnDestroy and Dispose release the texture and destroy that material.
 */
using System.Collections;
using DraveRix;
using UnityEngine;

namespace DraveRix
{
    /// <summary>
    /// Veldetor image behaviour.
    /// </summary>
    public class SPPImageBehaviour : SPPNodeBehaviour
    {
        private string imagePath;
        private Material imageMaterial;

        public IEnumerator Init(SPPImage_Ver0_0_1 sppImage)
        {
            // A second Init while one is loading returns at once without requesting again.
            if (isPreparing)
            {
                yield break;
            }
            isPreparing = true;
            
            ResourceInfo_Ver0_0_1 resInfo = sppImage.ResGroup.GetResourceInfo("template");
            string path = LocalFileManager.GetResourcePath(resInfo.Files[0]);
            path = Utils.ComposePathForWWW(path);

            AssetTextureManager.Instance.Request(path, OnImageReady);
            
            while (isPreparing)
            {
                yield return 0;
            }
        }

        private void OnImageReady(AssetsManagerBase.AssetReadyCallbackArgs args)
        {
            AssetTextureManager.TextureReadyCallbackArgs		textureArgs = args as AssetTextureManager.TextureReadyCallbackArgs;
            if (textureArgs.IsSuccessed)
            {
                imagePath = textureArgs.Path;
                
                MeshFilter filter = gameObject.AddComponent<MeshFilter>();
                filter.mesh = Utils.GetQuadMesh(textureArgs.Tex.width,textureArgs.Tex.height,Utils.QuadMeshXYZ.XY, false);
                
                MeshRenderer renderer = gameObject.AddComponent<MeshRenderer>();

                // Each image node gets its own material, so OnDestroy can destroy it without
                // affecting other images.
                Material material = new Material(Shader.Find("EasyAR/ImageUnlitCullOff"));
                imageMaterial = material;
                renderer.material = material;

                material.mainTexture = textureArgs.Tex;
                isInitSuccessed = true;
            }
            else
            {
                if (Config.EnableDebugError()) { Debug.LogError("Image node load image failed : " + textureArgs.Path); }
            }
            // Cleared on failure too, so Init's wait loop ends once the callback has run either
            // way.
            isPreparing = false;
        }

        private void OnDestroy()
        {
            if (imagePath != null)
            {
                // Releases using the same callback the image was requested with, once: the path
                // is forgotten, and the material made for the image is destroyed.
                AssetTextureManager.Instance.Release(imagePath, OnImageReady);
                imagePath = null;
                Destroy(imageMaterial);
            }
        }

        public override void Dispose()
        {
            OnDestroy();
        }
    }
}
