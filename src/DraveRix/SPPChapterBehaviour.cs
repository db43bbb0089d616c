/*
 * Root behaviour of one chapter, deciding how the chapter is scaled when placed under a root
 * transform and which gravity applies while it is shown. Init treats a chapter with positive
 * marker width, height and scale as coming from the web editor, records its scaled marker size and
 * adds a default light group. SetupUnderRoot later sizes the chapter from that, and Show sets the
 * global Physics.gravity each time the chapter is activated.
 */
using UnityEngine;
using System.Collections;
using DraveRix;

namespace DraveRix
{
    /// <summary>
    /// Veldetor chapter behaviour.
    /// </summary>
    public class SPPChapterBehaviour : SPPNodeBehaviour
    {
        private bool needScale;
        private float markerWidth;
        private float markerHeight;
        private Vector3 m_OldGravity = new Vector3(0, -294.3f, 0);
        private Vector3 m_NormalGravity = new Vector3(0, -9.8f, 0);

        public override bool Show(bool active)
        {
            if (active)
            {
                // Physics.gravity is global, so the chapter activated last decides it for the
                // whole scene.
                Physics.gravity = needScale ? m_OldGravity : m_NormalGravity;
            }
            return base.Show(active);
        }
        
        public IEnumerator Init(SPPChapter_Ver0_0_1 chapter)
        {
            if (CheckIsFromWebEditor(chapter))
            {
                SetMarkerSizeAndScaleSetting(chapter);
                CreateDefaultLightGroup();
            }
            yield return 0;
        }

        private bool CheckIsFromWebEditor(SPPChapter_Ver0_0_1 chapter)
        {
            return chapter.MarkerWidth > 0 && chapter.MarkerHeight > 0 && chapter.MarkerScale > 0;
        }

        private void SetMarkerSizeAndScaleSetting(SPPChapter_Ver0_0_1 chapter)
        {
            markerWidth = chapter.MarkerWidth * chapter.MarkerScale;
            markerHeight = chapter.MarkerHeight * chapter.MarkerScale;
            needScale = true;
        }
        
        private void CreateDefaultLightGroup()
        {
            GameObject group = Instantiate(Resources.Load<GameObject>("DefaultLightGroup"), Vector3.zero, Quaternion.identity) as GameObject;
            group.transform.SetParent(transform);
        }

        /// <summary>
        /// Set the chapter under special transform.
        /// </summary>
        /// <param name="root"></param>
        public void SetupUnderRoot(Transform root, float targetSize)
        {
            transform.SetParent(root);
            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.identity;
            if (needScale)
            {
                // Scales by the inverse of the larger scaled marker side; for example width 400
                // and height 300 with scale 0.01 give 4 and 3, so localScale becomes 0.25.
                if (markerWidth > markerHeight)
                {
                    transform.localScale = Vector3.one / markerWidth;
                }
                else
                {
                    transform.localScale = Vector3.one / markerHeight;
                }
            }
            else
            {
                transform.localScale = Vector3.one;
                // Divides out the root's x scale relative to targetSize and multiplies each video
                // player's base factor by the same amount, inactive players included; for example
                // lossyScale.x 2 and targetSize 0.5 give factor 4 and localScale 0.25.
                float scaleFactor = root.lossyScale.x / targetSize;
                transform.localScale /= scaleFactor;
                SPVideoPlayer[] players = gameObject.GetComponentsInChildren<SPVideoPlayer>(true);
                foreach (SPVideoPlayer player in players)
                {
                    player.VideoScaleFactorBase *= scaleFactor;
                }
            }
        }
    }
}
