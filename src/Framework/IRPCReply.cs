/*
 * A reply exposes its RPC name and fills itself from a NetworkReader.
 */
namespace Framework
{
	//--------------------------------------------------------------------------------------------------
	public interface IRPCReply
	{
		string RPCName { get; }

		void SetReply(NetworkReader reader);
	}
}
