/*
 * Drives the shared PercentScript indicator. Awake resolves three localized labels, falling back
 * to built-in text for each. Show either orients and activates the indicator or hides it, and
 * SetPercentage and SetLoading write its label. OnDestroy hides the indicator only if it is still
 * parented here.
 */
using UnityEngine;

namespace DraveRix
{
public class ARLoadingBehaviour : MonoBehaviour
{
    private static readonly string UFO_Downloading_Default_Text = "缓存中";
    private static readonly string UFO_Loading_Default_Text = "即将呈现";
    private static readonly string UFO_Update_Default_Text = "更新中";

    /// <summary>
    /// With a label and 42, this produces the label followed by "42%".
    /// </summary>
    private static readonly string UFO_Downloading_Text_Format = "{0}{1}%";
    private static readonly string UFO_Loading_Text_Format = "{0}";
    private static readonly string UFO_Downloading_Localize_Key = "loading";
    private static readonly string UFO_Loading_Localize_Key = "comingUp";
    private static readonly string UFO_Update_Localize_Key = "Updating";

    private string ufoDownloadingLocalizeText;
    private string ufoLoadingLocalizeText;
    private string ufoUpdateLocalizeText;

    void Awake()
    {
        ufoDownloadingLocalizeText = NativeUIPlugin.GetLocalizeText(UFO_Downloading_Localize_Key);
        // A null or empty localized string falls back to the built-in default. The same rule
        // applies to the other two labels below.
        if (string.IsNullOrEmpty(ufoDownloadingLocalizeText))
            ufoDownloadingLocalizeText = UFO_Downloading_Default_Text;

        ufoLoadingLocalizeText = NativeUIPlugin.GetLocalizeText(UFO_Loading_Localize_Key);
        if (string.IsNullOrEmpty(ufoLoadingLocalizeText))
            ufoLoadingLocalizeText = UFO_Loading_Default_Text;

        ufoUpdateLocalizeText = NativeUIPlugin.GetLocalizeText(UFO_Update_Localize_Key);
        if (string.IsNullOrEmpty(ufoUpdateLocalizeText))
            ufoUpdateLocalizeText = UFO_Update_Default_Text;
    }

    public void Show(bool active)
    {
        if (active)
        {
            // Parenting first makes localRotation relative to this object. Detaching afterwards
            // keeps that world pose, so the indicator doesn't follow this object.
            PercentScript.Instance.transform.SetParent(this.transform);
            PercentScript.Instance.ScaleIcon();
			PercentScript.Instance.transform.localRotation = m_CalibrationRotation;
            PercentScript.Instance.transform.SetParent(null);
            PercentScript.Instance.gameObject.SetActive(true);
        }
        else
        {
            PercentScript.Instance.gameObject.SetActive(false);
            PercentScript.Instance.transform.SetParent(null);
        }

        // The text is cleared whether showing or hiding; callers set it afterwards.
        PercentScript.Instance.SetText(string.Empty);
    }

    /// <summary>
    /// 90 degrees about X, applied as the indicator's rotation relative to this object in Show.
    /// </summary>
    private Quaternion m_CalibrationRotation = Quaternion.Euler(90, 0, 0);

    public void SetPercentage(int percentage,bool IsUpdate = false)
    {
        // Updates and downloads share one format and differ only in the label placed before the
        // percentage.
        if(IsUpdate)
            PercentScript.Instance.SetText(string.Format(UFO_Downloading_Text_Format, ufoUpdateLocalizeText, percentage));
        else
            PercentScript.Instance.SetText(string.Format(UFO_Downloading_Text_Format, ufoDownloadingLocalizeText, percentage));
    }

    public void SetLoading()
    {
        PercentScript.Instance.SetText(string.Format(UFO_Loading_Text_Format, ufoLoadingLocalizeText));
    }

	void OnDestroy()
	{
        PercentScript percent = PercentScript.Instance;
		// Show detaches the indicator right after placing it, so this cleanup runs only when the
		// indicator is still parented to this object.
		if (percent != null && percent.transform.parent == this.transform)
		{
			percent.gameObject.SetActive(false);
			percent.transform.SetParent(null);
		}
	}
}
}
