namespace WelsaBex.Voice
{
    /// <summary>
    /// Synthesis voice; the name is handed to the synthesizer as voice_name.
    /// </summary>
    public enum Speaker
    {
        xiaoyan,
        yanping,
        jinger,
        donaldduck,
        baybyxu,
        nannan,
        xiaomeng,
        xiaolin,
        xiaoqian,
        xiaorong,
        xiaokun,
        xiaoqiang,
        xiaomei,
        dalong,
        Catherine,
        John,
        henry,
        xiaoqi,
    }
}
