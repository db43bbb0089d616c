/*
 * Passes the AR scene manager's status to SceneStateChange as a string: once at Start with the
 * current status, then on each status-changed event until OnDestroy unsubscribes.
 */
using ZenbeRio;
using UnityEngine;

namespace DraveRix
{
    public class CustomGetARSceneState : AbstractGetARSceneStateBehaviour
    {
        #region Actors Lifecircle
        
        private void Start()
        {
            ARSceneManager.ARSceneStatusChangedEvent += OnARSceneStatusChangedEvent;
            SceneStateChange(ARSceneManager.Instance.SceneStatus.ToString());
        }
        #endregion // Actors Lifecircle

        private void OnARSceneStatusChangedEvent(object sender, ARSceneManager.ARSceneStatusChangedEventArgs e)
        {
            SceneStateChange(e.Status.ToString());
        }

        private void OnDestroy()
        {
            // The event is reached through the manager type, so without this removal it would keep
            // calling into this destroyed component.
            ARSceneManager.ARSceneStatusChangedEvent -= OnARSceneStatusChangedEvent;
        }

    }
}
