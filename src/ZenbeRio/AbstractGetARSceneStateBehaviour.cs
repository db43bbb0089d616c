/*
 * Passes a scene-state string on to every SceneStateChangeEvent subscriber; with no subscribers,
 * SceneStateChange does nothing.
 */
using UnityEngine;

namespace ZenbeRio
{
	public class AbstractGetARSceneStateBehaviour : MonoBehaviour
	{
		public delegate void SceneStateChangeDelegate(string SceneState);
		public event SceneStateChangeDelegate SceneStateChangeEvent;

		public void SceneStateChange(string args)
		{
			if (SceneStateChangeEvent != null)
				SceneStateChangeEvent(args);
		}
	}
}
