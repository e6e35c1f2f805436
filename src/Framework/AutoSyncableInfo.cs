/*
 * Holds a sync id as both an int hash and a string, plus a container name and target flags.
 */
namespace Framework
{
	//--------------------------------------------------------------------------------------------------
	public struct AutoSyncableInfo
	{
		public int syncIdHash;
		public string syncIdString;
		public string syncContainer;
		public NetworkSyncTarget syncTarget;
	}
}
