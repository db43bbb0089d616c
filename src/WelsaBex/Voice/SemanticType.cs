namespace WelsaBex.Voice
{
    /// <summary>
    /// VoiceCustom only stores and saves this value; nothing reads a member of it, so none is
    /// defined.
    /// </summary>
    public enum SemanticType
    {
    }
}
