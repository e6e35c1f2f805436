using System;

namespace Framework
{
	/// <summary>
	/// Network message.
	/// </summary>
	public class NetworkMessage
	{
		/// <summary>
		/// The header order is fixed: the sequence id comes first, then the type id. The reader is
		/// left at the start of the body.
		/// </summary>
		public NetworkMessage(NetworkReader _reader, Action<int, MessageBody> _replyAction = null)
		{
			Reader = _reader;
			MsgSeqId = Reader.ReadInt32();
			MsgTypeId = Reader.ReadInt32();
			replyAction = _replyAction;
		}
		
		/// <summary>
		/// Message sequence number.
		/// </summary>
		public int MsgSeqId { get; private set; }

		/// <summary>
		/// Type of the message.
		/// </summary>
		public int MsgTypeId { get; private set; }

		/// <summary>
		/// Reader that can read the message content.
		/// </summary>
		public NetworkReader Reader { get; private set; }

		/// <summary>
		/// Returns true if the message is a reply to a previously send message.
		/// </summary>
		public bool IsReply
		{
			// A message built without a reply action counts as a reply. Messages that can be
			// answered are built with one.
			get { return replyAction == null; }
		}

		/// <summary>
		/// Reads the message.
		/// </summary>
		/// <returns>The message.</returns>
		/// <typeparam name="T">The message type.</typeparam>
		public T ReadMessage<T>() where T : MessageBody, new()
		{
			T msg = new T();
			msg.Deserialize(this);
			return msg;
		}
		
		/// <summary>
		/// Reply to the message.
		/// </summary>
		/// <param name="msg">Reply message.</param>
		public void Reply(MessageBody msg)
		{
			// Throws NullReferenceException if the message is itself a reply, because it then has
			// no reply action.
			replyAction(MsgSeqId, msg);
		}

		private Action<int, MessageBody> replyAction;
	}
}
