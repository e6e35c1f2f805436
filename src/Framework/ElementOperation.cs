/*
 * Callbacks for indexed changes: an element at its index, an index with old and new elements, or
 * an edit action on an element.
 */
using System;

namespace Framework
{
	//--------------------------------------------------------------------------------------------------
	public delegate void ElementOperation<T>(int idx, T element);
	public delegate void ElementReplacedOperation<T>(int idx, T oldElement, T newElement);
	public delegate void ElementModifier<T>(Action<T> editAction);
}
