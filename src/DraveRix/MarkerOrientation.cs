namespace DraveRix
{
    /// <summary>
    /// The plane of the marker that content stands on; the project's "markerOrientation" holds the
    /// integer value.
    /// </summary>
    public enum MarkerOrientation
    {
        XZ = 0,
        XY = 1,
    }
}
