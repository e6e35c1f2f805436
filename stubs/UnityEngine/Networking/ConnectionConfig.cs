// Stand-in for the Unity engine: the LLAPI connection settings (ConnectionConfig, HostTopology,
// ConnectionSimulatorConfig, QosType). The TCP transport is always reliable and ordered, so the settings are kept only.
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    public enum QosType
    {
        ReliableFragmented = 4,
        ReliableSequenced = 5
    }

    public class ConnectionConfig
    {
        internal readonly List<QosType> m_Channels = new List<QosType>();

        public byte MaxConnectionAttempt { get; set; } = 10;
        public uint DisconnectTimeout { get; set; } = 2000;
        public uint PingTimeout { get; set; } = 500;
        public byte NetworkDropThreshold { get; set; } = 5;
        public byte OverflowDropThreshold { get; set; } = 5;

        /// <summary>Adds a channel and returns its id (channels are numbered in the order they are added).</summary>
        public byte AddChannel(QosType value)
        {
            m_Channels.Add(value);
            return (byte)(m_Channels.Count - 1);
        }
    }

    public class HostTopology
    {
        public ConnectionConfig DefaultConfig { get; }

        public HostTopology(ConnectionConfig defaultConfig, int maxDefaultConnections)
        {
            DefaultConfig = defaultConfig;
        }
    }

    /// <summary>Delays and loss are not simulated: connections made with it behave as plain ones.</summary>
    public class ConnectionSimulatorConfig
    {
        public ConnectionSimulatorConfig(int outMinDelay, int outAvgDelay, int inMinDelay, int inAvgDelay, float packetLossPercentage) { }
    }
}
