namespace Framework
{
    /// <summary>
    /// The base of the game's login result, read from the server's login reply.
    /// </summary>
    public abstract class NetworkLoginResult
    {
    }
}
