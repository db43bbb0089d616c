/*
 * Base component with an overridable hook for loading a remote texture into a material; by default
 * it does nothing.
 */
using UnityEngine;

namespace ZenbeRio
{
	public class AbstractRemoteTextureBehaviour : MonoBehaviour
	{
		void Start()
		{
		}

		void Update()
		{
		}

		public virtual void LoadRemoteTexture(Material mat, string textureName, string imageId)
		{

		}
	}
}
