/*
 * Waits five seconds after Start, then forces a single garbage collection; it does not repeat.
 */
using System.Collections;
using UnityEngine;

namespace DraveRix
{
    public class GCManager : MonoBehaviour
    {
        void Start()
        {
            StartCoroutine(GCCollect());
        }


        private IEnumerator GCCollect()
        {
            yield return new WaitForSeconds(5);
            System.GC.Collect();
        }
    }
}
