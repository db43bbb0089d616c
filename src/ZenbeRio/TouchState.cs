namespace ZenbeRio
{
    /// <summary>
    /// Touch gesture on the content, as a bundle sees it.
    /// </summary>
    public enum TouchState
    {
        NoTouch,
        OneMove,
        TwoMove,
        TwoScale,
        OutOfControl
    }
}
