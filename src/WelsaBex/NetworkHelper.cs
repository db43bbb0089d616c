/*
 * Records the local host name and the player's IP address once, in Awake, for other components to
 * read.
 */
using UnityEngine;

namespace WelsaBex{
    public class NetworkHelper : VeldeTorSerializeBaseV2
    {
        public string LocalHostName { get; private set; }

        public string LocalHostAddress { get; private set; }

        private void Awake()
        {
            LocalHostName = System.Net.Dns.GetHostName();
            LocalHostAddress = Network.player.ipAddress;
        }
    }
}
