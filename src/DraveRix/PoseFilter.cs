/*
 * Smooths the pose of the object it is attached to just before each render by blending the current
 * transform toward the previous filtered pose, then writing the result back. OnPreRender is
 * invoked only on camera objects, so the filtering runs only there. On the first frame the init
 * flags make the filtered pose equal the raw pose.
 */
using UnityEngine;

namespace DraveRix
{
	public class PoseFilter : MonoBehaviour
	{
		public float lowPassRotationFactor = 0.8f;
		public float lowPassPositionFactor = 0.8f;

		private bool rotationInit = true;
		private bool positionInit = true;
		private Quaternion lastFilteredRotation = new Quaternion();
		private Vector3 lastFilteredPosition = new Vector3();
	
		// Use this for initialization
		void Start () 
		{
		}
	
		void OnPreRender()
		{
			Quaternion filteredRotation = lowPassFilterQuaternion(lastFilteredRotation, transform.rotation, lowPassRotationFactor, rotationInit);
			transform.rotation = filteredRotation;
			lastFilteredRotation = filteredRotation;
			rotationInit = false;

			// Position blend: with factor 0.8, previous filtered x 0 and current x 10, the result
			// is 8.
			Vector3 filteredPosition = lowPassFilter(transform.position, ref lastFilteredPosition, lowPassPositionFactor, positionInit);
			transform.position = filteredPosition;
			lastFilteredPosition = filteredPosition;
			positionInit = false;
		}

	    // Update is called once per frame
	    void Update () 
		{
		}

		void OnPostRender()
		{
		}

		private Quaternion lowPassFilterQuaternion(Quaternion intermediateValue, Quaternion targetValue, float factor, bool init)
		{
			if(init)
				intermediateValue = targetValue;

			// Quaternion.Lerp clamps the factor to 0–1; a factor of 1 turns the smoothing off.
			intermediateValue = Quaternion.Lerp(intermediateValue, targetValue, factor);
			return intermediateValue;
		}

		private Vector3 lowPassFilter(Vector3 targetValue, ref Vector3 intermediateValueBuf, float factor, bool init)
		{
			if(init)
				intermediateValueBuf = targetValue;

			Vector3 intermediateValue;
			// The factor is not clamped here, so values outside 0–1 overshoot.
			intermediateValue.x = targetValue.x * factor + intermediateValueBuf.x * (1 - factor); 
			intermediateValue.y = targetValue.y * factor + intermediateValueBuf.y * (1 - factor); 
			intermediateValue.z = targetValue.z * factor + intermediateValueBuf.z * (1 - factor); 
			intermediateValueBuf = intermediateValue;

			return intermediateValue; 
		}
	}
}
