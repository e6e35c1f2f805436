using System;

namespace Framework
{
	/// <summary>
	/// A reply may arrive before or after HandleReply is called; both orders end with the handler
	/// invoked once.
	/// </summary>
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
		/// With no handler yet, only the flag is set and the value is not read; a later HandleReply
		/// then passes the default value of T.
		/// </summary>
		public void SetReply(NetworkReader reader)
		{
			GotReply = true;
			if (replyHandler != null)
			{
				try
				{
					reply = (T) NetworkInternal.DeserialiseObject(typeof(T), reader);
					replyHandler.Invoke(reply);
				}
				catch (Exception ex)
				{
					NetworkEntity.logger.LogError("Error handling reply. Rpc: " + rpcName);
					NetworkEntity.logger.LogException(ex);
				}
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
