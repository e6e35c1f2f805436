/*
 * Type-name handling modes, numbered 0 to 2: None, Auto and Force.
 */
namespace Framework
{
	//--------------------------------------------------------------------------------------------------
	public enum NetworkTypeNameHandling
	{
		None,
		Auto,
		Force
	}
}
