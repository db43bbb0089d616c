using UnityEngine;

namespace SPVoiceAIInterface
{
    /// <summary>
    /// Holds the single order / result pair of the voice hub, registered by the hub itself.
    /// </summary>
    public static class InterfaceManager
    {
        private static ISPVoiceAIOrderInterface s_Order;
        private static ISPVoiceAIResultPushInterface s_Sender;
        private static MonoBehaviour s_Host;

        /// <summary>
        /// Registers the pair; a later call replaces the earlier one.
        /// </summary>
        public static void Init(ISPVoiceAIOrderInterface order, ISPVoiceAIResultPushInterface sender, MonoBehaviour host)
        {
            s_Order = order;
            s_Sender = sender;
            s_Host = host;
        }

        /// <summary>
        /// Null when nothing is registered or the hub that registered it is destroyed.
        /// </summary>
        public static ISPVoiceAIOrderInterface GetOrder()
        {
            return s_Host != null ? s_Order : null;
        }

        public static ISPVoiceAIResultPushInterface GetSender()
        {
            return s_Host != null ? s_Sender : null;
        }
    }
}
