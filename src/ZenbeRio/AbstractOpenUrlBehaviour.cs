/*
 * Base component whose overridable URL-opening hook does nothing by default.
 */
using UnityEngine;

namespace ZenbeRio
{
	public class AbstractOpenUrlBehaviour : MonoBehaviour
	{
		public virtual void OpenURL(string url)
		{
		}
	}
}
