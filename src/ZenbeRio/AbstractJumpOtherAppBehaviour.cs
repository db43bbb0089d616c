/*
 * Base hook for switching to another app; by default it only logs that it can't.
 */
using UnityEngine;

namespace ZenbeRio
{
	public class AbstractJumpOtherAppBehaviour : MonoBehaviour
	{
		public virtual void JumpOtherApp(string appUrl, string downloadUrl)
		{
			Debug.Log("Can't jump app in Editor");
		}
	}
}
