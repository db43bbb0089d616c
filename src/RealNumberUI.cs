using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows a whole number on the Text of its object.
/// </summary>
public class RealNumberUI : MonoBehaviour
{
    private int m_NumberValue;

    public int NumberValue
    {
        get { return m_NumberValue; }
        set
        {
            m_NumberValue = value;
            Text text = GetComponent<Text>();
            if (text != null)
            {
                text.text = m_NumberValue.ToString();
            }
        }
    }
}
