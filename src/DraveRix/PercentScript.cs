/*
 * Shows a loading indicator made of a percentage label and UFO and wave images. Awake records the
 * singleton and deactivates the object, so it starts hidden. Each enable clears every graphic and
 * starts the enter coroutine; UFOEnterOver swaps that for the loop coroutine. ChangeCamera and
 * ScaleIcon mirror the indicator horizontally for the front camera.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

namespace DraveRix
{
	public class PercentScript : MonoBehaviour
	{
		public Text PercentageText;
		public RawImage UFOImage;
		public RawImage WaveImage1;
		public RawImage WaveImage2;
		public RawImage WaveImage3;

		private int percentage;

		private Vector3 m_BackCameraScale = new Vector3(0.002f, 0.002f, 0.002f);
		private Vector3 m_FrontCameraScale = new Vector3(-0.002f, 0.002f, 0.002f);
		private bool m_IsBackCamera = true;

		private static PercentScript s_Instance = null;
		public static PercentScript Instance 
		{ 
			get { return s_Instance; }
		}

		void Awake()
		{
			s_Instance = this;
			// The instance is stored before hiding, so callers can still reach it through Instance
			// while it is inactive.
			gameObject.SetActive (false);
		}

		public void ChangeCamera(bool isBackCam)
		{
			m_IsBackCamera = isBackCam;
			// Keeps the x magnitude and sets only its sign: 0.002 becomes -0.002 for the front
			// camera and 0.002 again for the back.
			transform.localScale = new Vector3(Mathf.Abs(transform.localScale.x) * (m_IsBackCamera ? 1 : -1), transform.localScale.y, transform.localScale.z);
		}

		public void ScaleIcon()
		{
			// Resets the scale to a 0.002 magnitude, mirrored according to the camera set last.
			transform.localScale = m_IsBackCamera ? m_BackCameraScale : m_FrontCameraScale;
		}

		/// <summary>
		/// 进度显示百分比
		/// </summary>
		/// <value>The percentage.</value>
		public int Percentage 
		{
			get
			{ 
				return percentage; 
			}
			set
			{ 
				SetPercent(value);
			}
		}

		private void SetPercent(int value)
		{
			percentage = value;
			// No clamping is applied: 45 shows "45%", and 150 shows "150%".
			PercentageText.text = value + "%";
		}

		/// <summary>
		/// 设置自定义进度显示
		/// </summary>
		/// <param name="text">Text.</param>
		public void SetText(string text)
		{
			// Changes only the label; Percentage keeps its last value.
			PercentageText.text = text;
		}

		IEnumerator OnUFOEnter()
		{
			animation.Play("UFOLoadingEnter");
			yield return 0;
			while(true) 
			{
				// Re-applied every frame while the coroutine runs, so all graphics stay
				// transparent during the enter animation.
				PercentageText.color = Color.clear;
				UFOImage.color = Color.clear;
				WaveImage1.color = Color.clear;
				WaveImage2.color = Color.clear;
				WaveImage3.color = Color.clear;
				yield return 0;
			}
		}

		IEnumerator OnWaveLoop()
		{
			animation.Play("UFOLoadingLoop");
			yield return 0;
			while(true) 
			{
				// Only the label and UFO image are made visible; the three wave images stay clear.
				PercentageText.color = Color.white;
				UFOImage.color = Color.white;
				WaveImage1.color = Color.clear;
				WaveImage2.color = Color.clear;
				WaveImage3.color = Color.clear;
				yield return 0;
			}
		}

		void OnEnable()
		{
			PercentageText.color = Color.clear;
			UFOImage.color = Color.clear;
			WaveImage1.color = Color.clear;
			WaveImage2.color = Color.clear;
			WaveImage3.color = Color.clear;
			StartCoroutine(OnUFOEnter());
		}

		public void UFOEnterOver()
		{
			// Stopping the enter coroutine first stops it from clearing the colors each frame,
			// which would undo the loop's colors.
			StopAllCoroutines();
			StartCoroutine(OnWaveLoop());
		}
	}
}
