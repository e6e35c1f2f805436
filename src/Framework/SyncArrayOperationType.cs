/*
 * Array change kinds, numbered 0 to 3: Insert, Modify, Replace and Remove.
 */
namespace Framework
{
	//--------------------------------------------------------------------------------------------------
	public enum SyncArrayOperationType
	{
		Insert,
		Modify,
		Replace,
		Remove
	};
}
