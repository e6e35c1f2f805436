/*
 * Bit flags that choose sync recipients. OwnerAndOthers is 1 | 2, which gives 3.
 */
namespace Framework
{
	//--------------------------------------------------------------------------------------------------
	[System.Flags]
	public enum NetworkSyncTarget
	{
		Owner = 1<<0,
		Others = 1<<1,
		OwnerAndOthers = Owner | Others
	}
}
