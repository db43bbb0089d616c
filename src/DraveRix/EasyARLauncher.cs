/*
 * Overrides the pause handler with an empty body, so pausing does nothing here.
 */
using UnityEngine;
using EasyAR;

namespace DraveRix
{
    public class EasyARLauncher : EasyARBehaviour
    {
        protected override void OnApplicationPause(bool pause)
        {

        }
    }
}
