/*
 * Keeps listeners in linked-list nodes borrowed from the shared GameEventPool stack and calls them
 * in turn. AddListener pops a node and appends it, and RemoveListener hands the found node back to
 * the pool. The GameEvent subclasses differ only in argument count: Invoke walks the nodes, casts
 * each value to T and passes it to the subclass's Execute. Any exception is logged so the
 * remaining listeners still run.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// State aware events that check for their own exceptions allowing us to handle nasty errors more gracefully.

namespace Framework {
	public abstract class BaseGameEvent<T> where T:IGameEventListener {
		/// <summary>
		/// A listener added twice gets two nodes and is executed twice per Invoke.
		/// </summary>
		protected LinkedList<IGameEventListener> listeners = new LinkedList<IGameEventListener>();

		public void AddListener(T listener) {
			// Requires GameEventPool.SetSize to have run, since pool is null until then; an empty
			// pool grows by one node instead of failing.
			if (GameEventPool.pool.Count == 0) {
				GameEventPool.pool.Push(new LinkedListNode<IGameEventListener>(null));
				Debug.LogWarning("GameEventPool capacity increased!");
			}
			var p = GameEventPool.pool.Pop();
			if (p != null) {
				p.Value = listener;
				listeners.AddLast(p);
			}
		}

		public void RemoveListener(T listener) {
			// Find returns the first matching node, so each duplicate registration needs its own
			// RemoveListener call.
			var p = listeners.Find(listener);
			if (p != null) {
				listeners.Remove(p);
				GameEventPool.pool.Push(p);
			}
		}
	}

	public abstract class GameEvent<T> : BaseGameEvent<T> where T : IGameEventListener {
		protected abstract void Execute(T listener);

		public void Invoke() {
			// Iterates nodes directly. Next is read before Execute, so the current listener
			// may remove itself without later listeners being skipped.
			LinkedListNode<IGameEventListener> next;
			// A listener appended during Execute runs in this same pass, unless the current node
			// was last, because next was already read as null.
			for (var iter = listeners.First; iter != null; iter = next) {
				next = iter.Next;
				try {
					Execute((T)iter.Value);
				}
				catch (Exception e) { UnityEngine.Debug.LogException(e); }
			}
		}
	}

	public abstract class GameEvent<T,T1> : BaseGameEvent<T> where T : IGameEventListener {
		protected abstract void Execute(T listener, T1 arg1);

		public void Invoke(T1 arg1) {
			LinkedListNode<IGameEventListener> next;
			for (var iter = listeners.First; iter != null; iter = next) {
				next = iter.Next;
				try {
					Execute((T)iter.Value, arg1);
				}
				catch (Exception e) { UnityEngine.Debug.LogException(e); }
			}
		}
	}

	public abstract class GameEvent<T,T1,T2> : BaseGameEvent<T> where T : IGameEventListener {
		protected abstract void Execute(T listener, T1 arg1, T2 arg2);

		public void Invoke(T1 arg1, T2 arg2) {
			LinkedListNode<IGameEventListener> next;
			for (var iter = listeners.First; iter != null; iter = next) {
				next = iter.Next;
				try {
					Execute((T)iter.Value, arg1, arg2);
				}
				catch (Exception e) { UnityEngine.Debug.LogException(e); }
			}
		}
	}

	public abstract class GameEvent<T,T1,T2,T3> : BaseGameEvent<T> where T : IGameEventListener {
		protected abstract void Execute(T listener, T1 arg1, T2 arg2, T3 arg3);

		public void Invoke(T1 arg1, T2 arg2, T3 arg3) {
			LinkedListNode<IGameEventListener> next;
			for (var iter = listeners.First; iter != null; iter = next) {
				next = iter.Next;
				try {
					Execute((T)iter.Value, arg1, arg2, arg3);
				}
				catch (Exception e) {
					UnityEngine.Debug.LogException(e);
				}
			}
		}
	}
}
