/*
 * Samples a piecewise Catmull-Rom curve through ControlPoints into CurveCoordinates, storing a
 * matching tangent per sample in Tangents. Each pair of neighbouring control points forms one
 * segment. Its end tangents are half the difference of the surrounding points, or the plain chord
 * at an open end. CatmullRom.Interpolate is then called CurveResolution times per segment. For
 * example, an open curve with 4 points and resolution 10 yields 3 segments and 30 samples.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
//绘制曲线轨迹
public class CurveImplementation : MonoBehaviour {
	[HideInInspector]
	public Vector3[] CurveCoordinates;
	[HideInInspector]
	public List<Vector3> ControlPoints;
	private Vector3[] Tangents;
	private bool ClosedLoop;
	/// <summary>
	/// Samples taken per segment; the final open segment divides by CurveResolution - 1.
	/// </summary>
	public int CurveResolution = 10;
	List<Vector3> points = new List<Vector3>();
	List<Vector3> waypoints = new List<Vector3>();

	public void DrawSpline()
	{
		Vector3 tempPoint1,tempPoint2,tempTangent1,tempTangent2;
		int numPoints;
		if (ClosedLoop) {
			numPoints = CurveResolution * ControlPoints.Count;
		} else {
			numPoints = CurveResolution * (ControlPoints.Count - 1);
		}
		
		// An open curve with fewer than two points gives zero or a negative count, so the previous
		// CurveCoordinates array stays untouched.
		if(numPoints > 0)
		{
			CurveCoordinates = new Vector3[numPoints];
			Tangents = new Vector3[numPoints];
			// An open curve has Count - 1 segments; a closed one has Count, the last joining back
			// to point 0.
			int preIndex = ClosedLoop ? 0 : 1;
			for (int i = 0; i < ControlPoints.Count - preIndex; i++)
			{
				tempPoint1 = ControlPoints[i];
				tempPoint2 = ClosedLoop && i == ControlPoints.Count - 1 ? ControlPoints[0] : ControlPoints[i + 1];
				if (i == 0) {
					// For the first segment, a closed curve takes the last point as the previous
					// neighbour, while an open curve uses the chord to the next point.
					tempTangent1 = ClosedLoop ? 0.5f * (tempPoint2 - ControlPoints [ControlPoints.Count - 1]) : tempPoint2 - tempPoint1;
				} else {
					tempTangent1 = 0.5f * (tempPoint2 - ControlPoints [i - 1]);
				}
				if (ClosedLoop) {
					if(i == ControlPoints.Count - 1){
						// The modulo wraps past the end: with 5 points and i = 4, (4 + 2) % 5 = 1,
						// so the tangent at point 0 is half of point 1 minus point 4.
						tempTangent2 = 0.5f * (ControlPoints[(i + 2) % ControlPoints.Count] - tempPoint1);
					}else if (i == 0) {
						tempTangent2 = 0.5f * (ControlPoints[i + 2] - tempPoint1);
					}else{
						tempTangent2 = 0.5f * (ControlPoints[(i + 2) % ControlPoints.Count] - tempPoint1);
					}
				} else {
					// Inner points get the centred difference; the last open segment falls back to
					// its own chord as end tangent.
					if( i < ControlPoints.Count - 2 ){
						tempTangent2 = 0.5f*(ControlPoints[(i+2) % ControlPoints.Count] - tempPoint1);
					}else{
						tempTangent2 = tempPoint2 - tempPoint1;
					}
				}

				Vector3 tangent;
				Vector3 position;
				float weight;
				float newSegmentStep = 1f / CurveResolution;
				// On the last segment the step widens so the final sample hits weight 1 exactly:
				// with resolution 10, the weights run 0, 1/9, up to 9/9.
				if((i == ControlPoints.Count - 2 && !ClosedLoop) || (i == ControlPoints.Count - 1 && ClosedLoop)){
					newSegmentStep = 1f / (CurveResolution-1);
				}
				for (int j = 0 ; j < CurveResolution; j++)
				{
					weight = j * newSegmentStep;

					position = CatmullRom.Interpolate(tempPoint1, tempPoint2, tempTangent1, tempTangent2, weight, out tangent);
					// Segment i fills slots i*CurveResolution to i*CurveResolution +
					// CurveResolution - 1, laying segments end to end.
					CurveCoordinates[i * CurveResolution + j] = position;
					Tangents[i * CurveResolution + j] = tangent;
				}
			}
		}
	}
}
