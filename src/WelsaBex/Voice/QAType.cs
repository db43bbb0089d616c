namespace WelsaBex.Voice
{
    /// <summary>
    /// Question-answering service; the name is handed to the QA search as it is.
    /// </summary>
    public enum QAType
    {
        baike,
        openQA,
        datetime,
        calc,
        chat,
        none,
    }
}
