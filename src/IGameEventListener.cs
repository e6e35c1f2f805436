/// <summary>
/// Marker for listeners of Framework.GameEvent.
/// </summary>
public interface IGameEventListener
{
}
