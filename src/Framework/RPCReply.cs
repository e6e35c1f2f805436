/*
 * Holds the reply to one RPC sent with NetworkRPCWithReply. SetReply and HandleReply may run in
 * either order, whichever runs second calls the handler, and any exception is logged rather than
 * thrown.
 */
using System;

namespace Framework
{
	public class RPCReply<T> : IRPCReply
	{
		private readonly string rpcName;

		public string RPCName
		{
			get { return rpcName; }
		}

		public RPCReply(string _rpcName)
		{
			rpcName = _rpcName;
		}

		public bool GotReply { get; private set; }

		private T reply;
		private Action<T> replyHandler;

		/// <summary>
		/// The value is read at once; with no handler yet, a later HandleReply passes it.
		/// </summary>
		public void SetReply(NetworkReader reader)
		{
			// Set before deserialising, so if reading fails, a later HandleReply passes
			// default(T).
			GotReply = true;
			try
			{
				reply = (T) NetworkInternal.DeserialiseObject(typeof(T), reader);
				if (replyHandler != null)
				{
					replyHandler.Invoke(reply);
				}
			}
			catch (Exception ex)
			{
				NetworkEntity.logger.LogError("Error handling reply. Rpc: " + rpcName);
				NetworkEntity.logger.LogException(ex);
			}
		}

		public void HandleReply(Action<T> _replyHandler)
		{
			replyHandler = _replyHandler;
			if (GotReply)
			{
				try
				{
					replyHandler.Invoke(reply);
				}
				catch (Exception ex)
				{
					NetworkEntity.logger.LogError("Error handling reply. Rpc: " + rpcName);
					NetworkEntity.logger.LogException(ex);
				}
			}
		}
	}
}
