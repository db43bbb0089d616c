namespace ZenbeRio
{
    /// <summary>
    /// The AR scene agent a bundle's SPAgent is bound to.
    /// </summary>
    public interface ISPInteractive
    {
    }
}
