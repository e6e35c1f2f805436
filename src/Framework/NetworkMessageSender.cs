/*
 * Two send paths: a MessageBody that returns an int, or a raw byte array with an explicit length
 * that returns a bool.
 */
using UnityEngine.Networking;

namespace Framework
{
	public interface NetworkMessageSender
	{
		int SendNetworkMessage(NetworkConnection connection, MessageBody msgBody);
		bool SendNetworkMessage(NetworkConnection connection, byte[] dataToSend, uint dataToSendLength);
	}
}
