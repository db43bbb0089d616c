/*
 * Plain data describing an image target's dataset and its marker dimensions.
 */
using UnityEngine;

namespace DraveRix
{
    public class DatasetInfo 
    {
        public float ExpectedSize;
        public float MarkerWidth;
        public float MarkerHeight;
        public string DatasetPath;
    }
}
