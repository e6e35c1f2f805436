/*
 * Keeps the client's synced friend array and raises OnModified with the whole array.
 */
using UnityEngine;

namespace Framework
{
	[System.Serializable]
	public class FriendSyncArray : SyncArray<Friend>
	{
		public FriendSyncArray(bool isServer)
			: base(isServer)
		{
		}
	}

	[NetworkSyncId("FriendList")]
	public class FriendListClient : NetworkBehaviour
	{
		[SyncAuto]
		[SerializeField]
		private FriendSyncArray friends = new FriendSyncArray(false);

		private event System.Action<FriendSyncArray> _onModified;
		public event System.Action<FriendSyncArray> OnModified
		{
			add
			{
				_onModified += value;
				// A new subscriber is called at once with the current array, so it does not wait
				// for the next change.
				value(friends);
			}
			remove
			{
				_onModified -= value;
			}
		}

		/// <summary>
		/// Only element insertions and removals raise OnModified; the handlers are attached when
		/// the network behaviour is initialised.
		/// </summary>
		public override void NetworkInitialise()
		{
			friends.OnElementInserted += (int i, Friend el) =>
			{
				if (_onModified != null)
				{
					_onModified(friends);
				}
			};

			friends.OnElementRemoved += (int i, Friend el) =>
			{
				if (_onModified != null)
				{
					_onModified(friends);
				}
			};
		}
	}
}
