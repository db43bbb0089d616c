using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows a time in seconds as "m:ss" on the Text of its object.
/// </summary>
public class RealTimeUI : MonoBehaviour
{
    public int TimeValue
    {
        set
        {
            Text text = GetComponent<Text>();
            if (text != null)
            {
                text.text = string.Format("{0}:{1:00}", value / 60, value % 60);
            }
        }
    }
}
