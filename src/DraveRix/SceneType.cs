namespace DraveRix
{
    /// <summary>
    /// Kind of content a cloud hit asks to load.
    /// </summary>
    public enum SceneType
    {
        Unknown,
        CloudScene
    }
}
