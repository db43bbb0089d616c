/*
 * Wraps a ZenbeRio.IMarkerPick handed over through Init and forwards calls to it. Until a non-null
 * picker is set, the getters return null or false, and the corner setters and
 * Capture/StartSync/StopSync do nothing. The corner properties are write-only and keep no local
 * copy, so corners set before Init are lost.
 */
using UnityEngine;

namespace WelsaBex{
    public class MarkerPicker : VeldeTorSerializeBaseV2
    {
        private ZenbeRio.IMarkerPick m_Picker;

        public Texture Tex { get { return m_Picker == null ? null : m_Picker.Tex; } }
        public RenderTexture RenderTex { get { return m_Picker == null ? null : m_Picker.RenderTex; } }

        public Vector3 LeftTop { set { if (m_Picker != null) { m_Picker.LeftTop = value; } } }
        public Vector3 RightTop { set { if (m_Picker != null) { m_Picker.RightTop = value; } } }
        public Vector3 LeftBottom { set { if (m_Picker != null) { m_Picker.LeftBottom = value; } } }
        public Vector3 RightBottom { set { if (m_Picker != null) { m_Picker.RightBottom = value; } } }

        public bool IsValid { get { return m_Picker == null ? false : m_Picker.IsValid; } }

        public void Init(ZenbeRio.IMarkerPick picker)
        {
            m_Picker = picker;
        }

        public void Capture()
        {
            if (m_Picker == null) { return; }
            m_Picker.CaptureImpl();
        }

        public void StartSync()
        {
            if (m_Picker == null) { return; }
            m_Picker.StartSyncImpl();
        }

        public void StopSync()
        {
            if (m_Picker == null) { return; }
            m_Picker.StopSyncImpl();
        }
    }
}
