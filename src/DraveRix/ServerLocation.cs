namespace DraveRix
{
    /// <summary>
    /// Region of the web service; its name is sent as the location of a scene query.
    /// </summary>
    public enum ServerLocation
    {
        Mainland
    }
}
