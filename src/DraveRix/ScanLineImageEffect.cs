/*
 * Full-screen post effect that runs only while the component is enabled; Awake disables it, and
 * ScanLineOn and ScanLineOff toggle it. Each frame the source is edge-detected into one temporary
 * texture and blurred into a second. The scan-line material then composites the source with that
 * result, driven by two animated radii. Both temporaries are released each frame after the final
 * blit.
 */
using UnityEngine;

namespace DraveRix
{
	public class ScanLineImageEffect : MonoBehaviour
	{
		public Material EdgeDetectMat;
		public Material BlurMat;
		public Material ScanLineMat;

		public Color ScanLineColor1;
		public Color ScanLineColor2;

		[Range(0.0f, 3.0f)] public float EdgeDetectSampleDistance = 1.8f;
		[Range(0.0f, 1.0f)] public float BlurSampleDistance = 0.3f;

		public float FadeSpeedHead = 100f;
		public float FadeSpeedTail = 1f;
		public float FadeSpeedWhole = 1.5f;
		public float ScanSpeed = 0.6f;

		private float m_Screen_With;
		private float m_Screen_Height;
		private float m_FadeR_1;
		private float m_FadeR_2;

		private static ScanLineImageEffect s_Instance;
		public static ScanLineImageEffect Instance
		{
			get 
			{ 
				if(s_Instance == null && Config.EnableDebugError())
					Debug.LogError("[Unity] Can't found ScanLineImageEffect");
				
				return s_Instance; 
			}
		}

		void Awake()
		{
			s_Instance = this;
			enabled = false;
		}

		public void ScanLineOn()
		{
			enabled = true;
		}

		public void ScanLineOff()
		{
			enabled = false;
		}

		void OnEnable()
		{
			// Resetting the radii makes the sweep restart each time the effect is switched on.
			m_FadeR_1 = 0.6f;
			m_FadeR_2 = 0f;
		}

		void OnRenderImage(RenderTexture src, RenderTexture dest)
		{
			// Screen size is read on every frame because it can change, for example on rotation.
			m_Screen_With = Screen.width;
			m_Screen_Height = Screen.height;

			// 边缘检测
			EdgeDetectMat.SetFloat("_SampleDistance", EdgeDetectSampleDistance);
			RenderTexture tempTexture1 = RenderTexture.GetTemporary(Screen.width, Screen.height, 0, src.format);
			Graphics.Blit(src, tempTexture1, EdgeDetectMat);

			// 模糊
			BlurMat.SetFloat("_SampleDistance", BlurSampleDistance);
			RenderTexture tempTexture2 = RenderTexture.GetTemporary(Screen.width, Screen.height, 0, src.format);
			Graphics.Blit(tempTexture1, tempTexture2, BlurMat);

			// 合成
			ScanLineMat.SetTexture("_EffectTex", tempTexture2);
			ScanLineMat.SetColor("_ScanColor1", ScanLineColor1);
			ScanLineMat.SetColor("_ScanColor2", ScanLineColor2);
			ScanLineMat.SetFloat("_Screen_W", m_Screen_With);
			ScanLineMat.SetFloat("_Screen_H", m_Screen_Height);

			// 计算宽度动态变化效果
			m_FadeR_1 = Mathf.Lerp(m_FadeR_1, 1.6f, Time.deltaTime * ScanSpeed * 2 );
			if (m_FadeR_1 >= 1.4f)
			{
				m_FadeR_1 = 0.0f;
			}
			m_FadeR_2 = Mathf.Lerp(m_FadeR_2, 1.6f, Time.deltaTime * ScanSpeed * 2);
			// The second radius restarts only when it is past 1.35 and the first radius is at
			// least 0.6.
			if (m_FadeR_2 >= 1.35f && m_FadeR_1 >= 0.6)
			{
				m_FadeR_2 = 0.0f;
			}

			ScanLineMat.SetFloat("_FadeR_1", m_FadeR_1);
			ScanLineMat.SetFloat("_FadeR_2", m_FadeR_2);

			// The composite reads the original source; the processed edges reach it only through
			// _EffectTex.
			Graphics.Blit(src, dest, ScanLineMat);
			// Released only after the final blit, because ScanLineMat still samples tempTexture2.
			RenderTexture.ReleaseTemporary(tempTexture1);
			RenderTexture.ReleaseTemporary(tempTexture2);
		}
	}
}
