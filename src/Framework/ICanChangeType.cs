namespace Framework
{
	/// <summary>
	/// Marker interface; nothing reads it at run time.
	/// </summary>
	public interface ICanChangeType
	{
	}
}
