/*
 * Base component with empty, overridable hooks for hiding and showing UI.
 */
using UnityEngine;

namespace ZenbeRio
{
	public class AbstractCustomUIBehaviour : MonoBehaviour
	{
		public virtual void HideUI()
		{
		}

		public virtual void ShowUI()
		{
		}
	}
}
