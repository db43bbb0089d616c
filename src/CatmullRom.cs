using UnityEngine;

/// <summary>
/// Cubic Hermite interpolation between two points with their tangents, as used for Catmull-Rom
/// splines.
/// </summary>
public class CatmullRom
{
    /// <summary>
    /// The point at t (0..1) between start and end; tangent gets the derivative there.
    /// </summary>
    public static Vector3 Interpolate(Vector3 start, Vector3 end, Vector3 tanPoint1, Vector3 tanPoint2, float t, out Vector3 tangent)
    {
        float t2 = t * t;
        float t3 = t2 * t;

        float h00 = 2f * t3 - 3f * t2 + 1f;
        float h10 = t3 - 2f * t2 + t;
        float h01 = -2f * t3 + 3f * t2;
        float h11 = t3 - t2;

        float d00 = 6f * t2 - 6f * t;
        float d10 = 3f * t2 - 4f * t + 1f;
        float d01 = -6f * t2 + 6f * t;
        float d11 = 3f * t2 - 2f * t;

        tangent = d00 * start + d10 * tanPoint1 + d01 * end + d11 * tanPoint2;
        return h00 * start + h10 * tanPoint1 + h01 * end + h11 * tanPoint2;
    }
}
