/*
 * Places a model node's loaded model under this GameObject. Init requests the first file of the
 * "sixzip" resource from the shared model manager and waits until the callback delivers its
 * arguments. On success it instantiates a copy of the returned root as a child with an identity
 * local transform and sets every animation clip to loop. Show toggles that copy along with the
 * node, and OnDestroy or Dispose release the model by the path the manager reported.
 */
using System.Collections;
using DraveRix;
using UnityEngine;

namespace DraveRix
{
    /// <summary>
    /// Veldetor model behaviour.
    /// </summary>
    public class SPPModelBehaviour : SPPNodeBehaviour
    {
        private GameObject m_ModelGameObject;
        private string m_ModelPath;

        public IEnumerator Init(SPPModel_Ver0_0_1 sppModel)
        {
            if (isPreparing)
            {
                yield break;
            }
            isPreparing = true;

            AssetModelManager.ModelReadyCallbackArgs readyArgs = null;
            // The callback only stores its arguments; the loop below polls for them each frame, so
            // the result is handled inside this coroutine rather than in the callback.
            AssetModelManager.Instance.Request(LocalFileManager.GetResourcePath(sppModel.ResGroup.GetResourceInfo("sixzip").Files[0]), delegate (AssetsManagerBase.AssetReadyCallbackArgs args) { readyArgs = args as AssetModelManager.ModelReadyCallbackArgs; });
            while (readyArgs == null)
            {
                yield return 0;
            }

            if (readyArgs.IsSuccessed)
            {
                m_ModelGameObject = Instantiate(readyArgs.ModelRoot) as GameObject;
                m_ModelGameObject.transform.SetParent(transform);
                m_ModelGameObject.transform.localPosition = Vector3.zero;
                m_ModelGameObject.transform.localRotation = Quaternion.identity;
                m_ModelGameObject.transform.localScale = Vector3.one;
                m_ModelGameObject.SetActive(true);

                // Passing true includes animations on inactive children, so their clips loop too.
                Animation[] anims = m_ModelGameObject.GetComponentsInChildren<Animation>(true);
                foreach (Animation anim in anims)
                {
                    if (anim.clip != null)
                    {
                        anim.clip.wrapMode = WrapMode.Loop;
                    }
                }

                m_ModelPath = readyArgs.Path;
                isPreparing = false;
                isInitSuccessed = true;
            }
            else
            {
                isPreparing = false;
                isInitSuccessed = false;
            }
        }

        /// <summary>
        /// Toggles the model copy directly as well as through the base Show, and returns true
        /// whether or not a model was loaded.
        /// </summary>
        public override bool Show(bool active)
        {
            base.Show(active);
            if (m_ModelGameObject != null)
            {
                m_ModelGameObject.SetActive(active);
            }
            return true;
        }

        private void OnDestroy()
        {
            // Checks Instance because the manager may already be gone when this object is
            // destroyed. The path is forgotten after, so Dispose followed by the destroy releases
            // the model only once.
            if (m_ModelPath != null && AssetModelManager.Instance != null)
            {
                AssetModelManager.Instance.Release(m_ModelPath, null);
            }
            m_ModelPath = null;
        }

        public override void Dispose()
        {
            OnDestroy();
        }
    }
}
