using System.Collections;
using DraveRix;
using UnityEngine;

namespace DraveRix
{
    /// <summary>
    /// Veldetor text behaviour.
    /// </summary>
    public class SPPTextBehaviour : SPPNodeBehaviour
    {
        private const string Text_Shader_Name = "EasyAR/TextShaderZTestLE";
        private const string Text_Child_Name = "RealText";
        /// <summary>
        /// The child is scaled by 10 relative to the text node.
        /// </summary>
        private const float Text_Size_Adapt_Scale_Factor = 10.0f;
        
        /// <summary>
        /// The font which was preloaded when project start to run.
        /// For some reason, unity cannot create a font while being played on device, so you must use this font.
        /// </summary>
        public Font PreloadFont;

        /// <summary>
        /// Needs PreloadFont to be set; without it, reading textMesh.font.material throws, and this
        /// is logged as a failed init.
        /// </summary>
        public IEnumerator Init(SPPText_Ver0_0_1 text)
        {
            if (isPreparing)
            {
                yield break;
            }
            isPreparing = true;

            try
            {
                // The child unit to contain the real text component
                GameObject textChild = CreateRealTextChild();

                // Attach a text mesh component to the child. Use this text component, not the self one
                TextMesh textMesh = AttachTextMeshTo(textChild, text.Text, text.Size);
                
                SetupTextRenderer(textChild, textMesh.font.material, text.Color);
                isInitSuccessed = true;
            }
            catch (System.Exception e)
            {
                if (Config.EnableDebugError()) { Debug.LogError("[Unity] Create text node failed: " + e.ToString()); }
                isInitSuccessed = false;
            }

            isPreparing = false;
        }

        private GameObject CreateRealTextChild(Transform parent = null)
        {
            GameObject go = new GameObject(Text_Child_Name);
            go.transform.SetParent(parent == null ? transform : parent);
            go.transform.localPosition = Vector3.zero;
            go.transform.localRotation = Quaternion.identity;
            go.transform.localScale = Vector3.one * Text_Size_Adapt_Scale_Factor;
            return go;
        }

        private TextMesh AttachTextMeshTo(GameObject target, string text, int fontSize)
        {
            TextMesh textMesh = target.AddComponent<TextMesh>();

            textMesh.anchor = TextAnchor.MiddleCenter;
            textMesh.alignment = TextAlignment.Center;
            textMesh.fontSize = fontSize;
            textMesh.font = PreloadFont;
            textMesh.text = text;
            return textMesh;
        }

        private void SetupTextRenderer(GameObject target, Material textMat, Color textColor)
        {
            Renderer renderer = target.GetComponent<Renderer>();

            // The font material is assigned first and its shader swapped after, so the font atlas
            // texture stays in place.
            renderer.material = textMat;        
            renderer.material.shader = Shader.Find(Text_Shader_Name);
            renderer.material.color = textColor;
        }
    }
}
