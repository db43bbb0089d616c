using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows a whole number on the Text of its object.
/// </summary>
public class RealNumberUI : MonoBehaviour
{
    public int NumberValue
    {
        set
        {
            Text text = GetComponent<Text>();
            if (text != null)
            {
                text.text = value.ToString();
            }
        }
    }
}
