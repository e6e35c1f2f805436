/*
 * Callbacks for set changes: a single value, or an edit action on a value.
 */
using System;

namespace Framework
{
	//--------------------------------------------------------------------------------------------------
	public delegate void SetOperation<V>(V value);
	public delegate void SetValueModifier<V>(Action<V> editAction);
}
