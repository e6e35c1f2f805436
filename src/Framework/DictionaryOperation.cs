/*
 * Callbacks for keyed changes: a key with its value, a key with old and new values, or an edit
 * action on a value.
 */
namespace Framework
{
	//--------------------------------------------------------------------------------------------------
	public delegate void DictionaryOperation<K,V>(K key, V value);
	public delegate void DictionaryReplaceOperation<K,V>(K key, V oldValue, V newValue);
	public delegate void DictionaryValueModifier<V>(System.Action<V> editAction);
}
