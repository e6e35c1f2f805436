using System;

namespace Framework
{
	/// <summary>
	/// Base class for messages - put relevant data fields in here.
	/// </summary>
	public abstract class MessageBody
	{
		/// <summary>
		/// Deserialize the message using the supplied reader.
		/// </summary>
		/// <param name="reader">Reader.</param>
		public abstract void Deserialize(NetworkReader reader);

		/// <summary>
		/// Serialize the message using the supplied writer.
		/// </summary>
		/// <param name="writer">Writer.</param>
		public abstract void Serialize(NetworkWriter writer);

		/// <summary>
		/// Gets a id unique to the message type as an int.
		/// </summary>
		/// <typeparam name="T">Message type.</typeparam>
		public static int GetMessageId<T>()
		{
			return GetMessageId(typeof(T));
		}

		/// <summary>
		/// The id is the hash of the type's full name, so both ends must share the same type names
		/// and compute the hash the same way.
		/// </summary>
		private static int GetMessageId(Type t)
		{
			return t.FullName.GetHashCode();
		}

		public int MsgTypeId
		{
			get
			{
				// Zero serves as the "not yet computed" marker. A type whose name hashes to 0 is
				// recomputed on every call, and the result is still correct.
				if (_msgTypeId == 0)
					_msgTypeId = GetMessageId(GetType());
				return _msgTypeId;
			}
		}

		/// <summary>
		/// Keeps the incoming message so that Reply can answer it later. Bodies built locally have
		/// no message and cannot reply.
		/// </summary>
		public void Deserialize(NetworkMessage _netMessage)
		{
			netMessage = _netMessage;
			Deserialize(netMessage.Reader);
		}

		public void Reply(MessageBody msg)
		{
			if (netMessage == null)
				throw new InvalidOperationException("NetworkMessage: Cannot reply to message of type " + GetType());
			netMessage.Reply(msg);
		}

		NetworkMessage netMessage;
		int _msgTypeId;
	}
}
