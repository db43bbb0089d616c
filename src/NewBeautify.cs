/*
 * Camera image effect. While enabled, it filters the frame through two BilateralFilter passes into
 * temporary textures, then a BeautifyLast pass combines that result with the original into the
 * destination. Otherwise it copies the frame unchanged. Update measures the average frame rate
 * over windows of more than three seconds and sets enableBeautiy to true only above 30,
 * overwriting any value set elsewhere.
 */
using UnityEngine;

public class NewBeautify : MonoBehaviour {    
	public float smoothDegree; // 美颜度的值（0-1.0之间）
	
	public int showArea;  // 分左右两个区域展示原图和处理过的图，在测试的时候使用，0是左边，1是右边
	
    #region private members
    private Material mMat;
    private Material mMat2;
    private Material mLastMat;

	public bool enableBeautiy;

	private float startTS;

	private float avgFPS;

	private long sumFrameCount;
    #endregion

    #region mono functions
    void Start()
    {
		Shader BilateralFilterShader = Shader.Find("Custom/BilateralFilter");
		Shader BeautifyLastShader = Shader.Find("Custom/BeautifyLast");
		mMat = new Material(BilateralFilterShader);  
		mMat2 = new Material(BilateralFilterShader);  
		mLastMat = new Material(BeautifyLastShader);  
		enableBeautiy = true;  
    }

	void OnDestroy() {
		Destroy (mMat);
		Destroy (mMat2);
		Destroy (mLastMat);
	}

	void Update() {
		// A zero count marks the start of a new window at the current time.
		if (sumFrameCount <= 0)
			startTS = Time.fixedTime;

		sumFrameCount++;
		if (Time.fixedTime - startTS >3) {
			// For example, 100 frames over 3.2 seconds gives 31.25, which enables the effect.
			avgFPS = sumFrameCount / (Time.fixedTime - startTS);
			if (avgFPS > 30)
				enableBeautiy = true;
			else
				enableBeautiy = false;

			// Resetting the count makes the next Update start a new window.
			sumFrameCount=0;
			Debug.LogError ("avgFPS="+avgFPS + ",enableBeautiy="+enableBeautiy);
		}
	}

    /// <summary>
    /// Unity calls this on a component attached to a camera, with the rendered frame as s and the
    /// target as d.
    /// </summary>
    void OnRenderImage(RenderTexture s, RenderTexture d)
    { 
		// The materials are created in Start, so frames before then are copied unchanged.
		if (mMat != null && enableBeautiy) {
			mMat.SetTexture ("_MainTex", s);//设置了这个参数后，Blit()函数相当于自动设置Shader中名为_MainTex的纹理为Blit()函数中的s
			mMat.SetFloat ("_TexWidth", s.width);
			mMat.SetFloat ("_TexHeight", s.height);
			mMat.SetFloat ("_SmoothDegree", smoothDegree);
			mMat.SetFloat ("_ShowArea", showArea);

			// The temporary textures are screen-sized and use the source format. Both are released
			// after the final blit.
			RenderTexture bilaRt = RenderTexture.GetTemporary (Screen.width, Screen.height, 0, s.format);
			Graphics.Blit (s, bilaRt, mMat);

			mMat2.SetTexture ("_MainTex", bilaRt);
			mMat2.SetFloat ("_TexWidth", s.width);
			mMat2.SetFloat ("_TexHeight", s.height);
			mMat2.SetFloat ("_SmoothDegree", smoothDegree);
			mMat2.SetFloat ("_ShowArea", showArea);

			RenderTexture bilaRt2 = RenderTexture.GetTemporary (Screen.width, Screen.height, 0, s.format);
			Graphics.Blit (bilaRt, bilaRt2, mMat2);

			// The final pass reads the original frame as _MainTex and the twice-filtered frame as
			// _BilateralTex.
			mLastMat.SetTexture ("_MainTex", s);
			mLastMat.SetTexture ("_BilateralTex", bilaRt2);
			mLastMat.SetFloat ("_TexWidth", s.width);
			mLastMat.SetFloat ("_TexHeight", s.height);
			mLastMat.SetFloat ("_SmoothDegree", smoothDegree);
			mLastMat.SetFloat ("_ShowArea", showArea);

			Graphics.Blit (s, d, mLastMat);

			RenderTexture.ReleaseTemporary (bilaRt);
			RenderTexture.ReleaseTemporary (bilaRt2);
		} else {
			Graphics.Blit (s, d);
		}
    }
    #endregion
}
