/*
 * Lookup contract for network entities. It finds one by integer id through a bool-and-out pattern,
 * or it enumerates all entities of a given NetworkBehaviour type.
 */
using System.Collections.Generic;

namespace Framework
{
	//--------------------------------------------------------------------------------------------------
	public interface NetworkEntityContainer
	{
		bool TryGetNetworkEntityById(int networkEntityId, out NetworkEntity netEntity);
		IEnumerable<T> GetNetworkEntitiesOfType<T>() where T : NetworkBehaviour;
	}
}
