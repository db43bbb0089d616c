namespace DraveRix
{
    /// <summary>
    /// Save state of a local file path, as LocalFileManager tracks it.
    /// </summary>
    public enum FileState
    {
        Exist,
        NoFound,
        Saving,
        Error
    }
}
