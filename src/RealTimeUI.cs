using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows a time in seconds as "m:ss" on the Text of its object.
/// </summary>
public class RealTimeUI : MonoBehaviour
{
    private int m_TimeValue;

    public int TimeValue
    {
        get { return m_TimeValue; }
        set
        {
            m_TimeValue = value;
            Text text = GetComponent<Text>();
            if (text != null)
            {
                text.text = string.Format("{0}:{1:00}", m_TimeValue / 60, m_TimeValue % 60);
            }
        }
    }
}
