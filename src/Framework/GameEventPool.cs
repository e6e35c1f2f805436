/*
 * Holds the shared stack of empty linked-list nodes that events borrow for listeners; SetSize
 * replaces it with that many fresh nodes.
 */
using System.Collections.Generic;

namespace Framework {
	public static class GameEventPool {
		public static Stack<LinkedListNode<IGameEventListener>> pool;
		public static void SetSize(int capacity) {
			pool = new Stack<LinkedListNode<IGameEventListener>>(capacity);
			for (var i = 0; i < capacity; i++) {
				pool.Push(new LinkedListNode<IGameEventListener>(null));
			}
		}
	}
}
