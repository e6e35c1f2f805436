/*
 * A friend entry with an id, the time added, an optional presence and a display name.
 */
using Framework.UnityPort;
using Newtonsoft.Json;
using System;

namespace Framework
{
	[Serializable]
	public class Friend : NetworkSerialisable
	{
		public string id;
		public Int64 timeAdded;
		public EntityPresence Presence { get; set; }
		public bool HasPresence { get { return Presence != null; } }
		[JsonIgnore]
		public DisplayName displayName;

		public Friend(string _id, Int64 _timeAdded, DisplayName _displayName)
		{
			id = _id;
			timeAdded = _timeAdded;
			displayName = _displayName;
		}
		public Friend() { }

		/// <summary>
		/// The network form holds only the display name and then timeAdded; id and Presence are not
		/// sent. Deserialise must read in the same order.
		/// </summary>
		public void Serialise(NetworkWriter writer)
		{
			displayName.Serialise(writer);
			writer.Write(timeAdded);
		}

		public void Deserialise(NetworkReader reader)
		{
			displayName = new DisplayName();
			displayName.Deserialise(reader);
			timeAdded = reader.ReadInt64();
		}
	}
}
