/*
 * Receives transport events from UnityEngine.Networking. These are connection, data, data-error
 * and disconnection callbacks keyed by connection id, most carrying a NetworkError. The listener
 * also reports whether it acts as server or client, and it can disconnect a given connection.
 */
using UnityEngine.Networking;

namespace Framework
{
	//--------------------------------------------------------------------------------------------------
	public interface NetworkEventListener
	{
		string DebugName { get; }

		bool IsServer { get; }
		bool IsClient { get; }

		void HandleConnectionEvent(int connectionId, NetworkError error);
		void HandleDataError(int connectionId, NetworkError error);
		void HandleDataEvent(int connectionId, int channelId, byte[] data, int dataSize);
		void HandleDisconnectionEvent(int connectionId, NetworkError error);

		void Disconnect(NetworkConnection connection);
	}
}
