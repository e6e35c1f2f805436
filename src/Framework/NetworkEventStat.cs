/*
 * One reusable record in NetworkEntity's ring of recent events, overwritten in place.
 */
namespace Framework
{
    public class NetworkEventStat
    {
        public bool incoming;
        public NetworkInternal.InternalMessageType eventType;
        public string description;
        public int dataSize;
        public int frameOcurred;
    }
}
