namespace WelsaBex.Voice
{
    /// <summary>
    /// The chain VoiceCustom runs: record, speech recognition (SR), semantics / QA, synthesis
    /// (TTS). Saved as its int value.
    /// </summary>
    public enum OrderType
    {
        NONE,
        RECORD_SR_SEMANTIC_TTS,
        RECORD_SR_TTS,
        RECORD_SR_SEMANTIC,
        RECORD_SR,
        TTS,
    }
}
