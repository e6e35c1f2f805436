/*
 * Pooled objects implement PoolReset, the interface's only member.
 */
using UnityEngine;

namespace Framework
{
	public interface IObjectPoolItem
	{
		void PoolReset();
	}
}
