namespace ZenbeRio
{
    /// <summary>
    /// State of the AR scene, as a bundle sees it.
    /// </summary>
    public enum SceneState
    {
        Init,
        Found,
        Untracking,
        BarCodeScanning
    }
}
