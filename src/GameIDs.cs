/// <summary>
/// The game ids that the load balancer knows.
/// </summary>
public static class GameIDs
{
    public enum GameIDEnum
    {
        Dragon_BigWorld
    }
}
