namespace WelsaBex
{
    /// <summary>
    /// Marks where a bundle wants the AR scene agent; the agent is attached when the bundle is
    /// built.
    /// </summary>
    public class SPAgent : VeldeTorSerializeBaseV2
    {
        private ZenbeRio.ISPInteractive m_Agent;

        public void Init(ZenbeRio.ISPInteractive agent)
        {
            m_Agent = agent;
        }
    }
}
