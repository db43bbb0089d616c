namespace WelsaBex.Voice
{
    /// <summary>
    /// Recognition language; the name is handed to the recognizer as it is.
    /// </summary>
    public enum Language
    {
        zh_ch,
        zh_tw,
        en_us,
    }
}
