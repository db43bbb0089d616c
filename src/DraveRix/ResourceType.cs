namespace DraveRix
{
    /// <summary>
    /// Resource and node types; ResourceTypeHelper matches the lower-case member names against the
    /// config strings, so the names are part of the config format.
    /// </summary>
    public enum ResourceType
    {
        DataSet,
        MetaioDataSet,
        EasyARDataSet,
        Video,
        Model3D,
        AssetBundle,
        Image,
        Audio,
        Text,
        Button,
        Unknown,
    }
}
