/*
 * Drains NetworkTransport.Receive into one shared buffer until it reports no event, passing
 * connect, data and disconnect events to the listener registered for the event's socket; events on
 * unregistered sockets are dropped. Data packets are framed by their first byte. A packet with
 * START_SPLIT_PACKET_MASK set begins a split message, later packets from the same socket and
 * connection append their payload after that byte, and a packet whose first byte equals
 * END_SPLIT_PACKET delivers the assembled message. Reassembly state is kept per socket and
 * connection and is reset on connect and disconnect.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace Framework
{
/// <summary>
/// Pulls all pending transport events each call and reassembles split packets per connection.
/// </summary>
public class NetworkEventReceiver : MonoSingleton<NetworkEventReceiver>
{
    /// <summary>
    /// Size of the single receive buffer; packets are read into it one at a time, so a buffer
    /// handed to a listener is overwritten by the next event.
    /// </summary>
    public const int NETWORK_MESSAGE_MTU = 1024;
    public const int START_SPLIT_PACKET_MASK = 128;
    public const int END_SPLIT_PACKET = 1;

    readonly Dictionary<int, NetworkEventListener> netEventListeners = new Dictionary<int, NetworkEventListener>();
    private Dictionary<NetworkEventListener, SplitMessage> splitMessageBuilders = new Dictionary<NetworkEventListener, SplitMessage>();
    private readonly Dictionary<long, SplitMessage> connectionSplitMessages = new Dictionary<long, SplitMessage>();

    private byte[] inBuffer;

    readonly Logger logger = Logging.GetLogger(typeof(NetworkEventReceiver));

    /// <summary>
    /// ptr counts the bytes collected so far; 0 means no split message is in progress.
    /// </summary>
    class SplitMessage 
    {
        public int ptr;
        public byte[] data;
    }

    /// <summary>
    /// Receive reads into inBuffer, so it must not run before Start.
    /// </summary>
    void Start()
    {
        inBuffer = new byte[NETWORK_MESSAGE_MTU];
    }
    
    /// <summary>
    /// Add throws if the socket id or the listener is already registered.
    /// </summary>
    public void RegisterNetworkEventListener(int socketId, NetworkEventListener nEventListener)
    {
        netEventListeners.Add(socketId, nEventListener);
        // Reassembly buffer of 131072 bytes per connection of the listener; a split message that
        // grows larger is dropped.
        splitMessageBuilders.Add(nEventListener, new SplitMessage{data = new byte[131072]});
    }

    public void UnregisterNetworkEventListener(int socketId, NetworkEventListener nEventListener)
    {
        netEventListeners.Remove(socketId);
        splitMessageBuilders.Remove(nEventListener);
    }

    private static long SplitKey(int socketId, int connectionId)
    {
        // The socket id fills the high 32 bits and the connection id the low 32; the uint cast
        // stops a negative connection id from sign-extending over the socket bits. Example: socket
        // 2 and connection 5 give 0x0000000200000005.
        return ((long) socketId << 32) | (uint) connectionId;
    }

    private SplitMessage GetSplitMessage(int socketId, int connectionId, NetworkEventListener listener)
    {
        long key = SplitKey(socketId, connectionId);
        if (!connectionSplitMessages.TryGetValue(key, out SplitMessage sm))
        {
            // Created on a connection's first data event and sized like the listener's template
            // buffer.
            sm = new SplitMessage{data = new byte[splitMessageBuilders[listener].data.Length]};
            connectionSplitMessages.Add(key, sm);
        }
        return sm;
    }

	public void Receive()
	{
        while (true)
	    {
	        int socketId, connectionId, channelId, received;
            byte err;
	        NetworkEventType evt = NetworkTransport.Receive(out socketId, out connectionId, out channelId, inBuffer, inBuffer.Length, out received, out err);
	        var networkError = (NetworkError) err;

            // Because the loop ends only on Nothing, one call handles everything queued.
            if (evt == NetworkEventType.Nothing) break;

	        if (netEventListeners.TryGetValue(socketId, out NetworkEventListener netEventListener))
	        {
	            logger.Log("NetworkEventReceiver: " + netEventListener +
	                         " received network event " + evt + "\n" +
	                         "Socket: " + socketId + "\n" +
	                         "Connection: " + connectionId + "\n" +
	                         "Channel: " + channelId + "\n" +
	                         "ErrorCode: " + networkError);
	            
	            switch (evt)
	            {
	                case NetworkEventType.ConnectEvent:
	                    // Drops partial data left by an earlier connection with the same id.
	                    connectionSplitMessages.Remove(SplitKey(socketId, connectionId));
	                    netEventListener.HandleConnectionEvent(connectionId, networkError);
	                    break;

	                case NetworkEventType.DataEvent:
	                    if (networkError != NetworkError.Ok)
	                    {
	                        netEventListener.HandleDataError(connectionId, networkError);
	                    }
	                    else
	                    {
		                    SplitMessage sm = GetSplitMessage(socketId, connectionId, netEventListener);
		                    // While a message is in progress, every packet is treated as a
		                    // continuation, whatever its start bit.
		                    if (sm.ptr != 0)
		                    {
			                    // append
			                    if (received < 1 || received - 1 > sm.data.Length - sm.ptr)
			                    {
				                    logger.LogError("NetworkEventReceiver: split message from connection " + connectionId +
				                                    " exceeds reassembly buffer of " + sm.data.Length + " bytes. Discarding.");
				                    sm.ptr = 0;
				                    break;
			                    }

			                    System.Array.Copy(inBuffer, 1, sm.data, sm.ptr, received - 1);
			                    sm.ptr += (received - 1);

			                    // Only a header exactly equal to END_SPLIT_PACKET finishes the
			                    // message; any other value keeps collecting.
			                    if (inBuffer[0] == END_SPLIT_PACKET)
			                    {
				                    // end packet
				                    int fullLen = sm.ptr;
				                    sm.ptr = 0;
				                    netEventListener.HandleDataEvent(connectionId, channelId, sm.data, fullLen);
			                    }
		                    }
		                    else if ((inBuffer[0] & START_SPLIT_PACKET_MASK) != 0)
		                    {
			                    // The start packet's header byte is kept as the first byte of the
			                    // message, with the mask bit cleared.
			                    inBuffer[0] = (byte) (inBuffer[0] ^ START_SPLIT_PACKET_MASK);
			                    System.Array.Copy(inBuffer, 0, sm.data, sm.ptr, received);
			                    sm.ptr += received;
								// start packet
		                    }
		                    else
		                    {
			                    // complete packet
			                    netEventListener.HandleDataEvent(connectionId, channelId, inBuffer, received);
		                    }

		                    break;
	                    }
	                    
	                    break;

	                case NetworkEventType.DisconnectEvent:
	                    connectionSplitMessages.Remove(SplitKey(socketId, connectionId));
	                    netEventListener.HandleDisconnectionEvent(connectionId, networkError);
	                    break;
	            }
	        }
	    }
	}
}
}
