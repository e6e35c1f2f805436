/*
 * A dictionary of dictionaries, so values are looked up by a pair of keys.
 */
using System.Collections.Generic;

public class MultiKeyDictionary<T1,T2,T3> : Dictionary<T1, Dictionary<T2, T3>>
{
    /// <summary>
    /// Reading a missing outer key adds an empty inner dictionary and returns it, so this getter
    /// can change the collection.
    /// </summary>
    public new Dictionary<T2, T3> this[T1 key]
    {
        get
        {
            if (!ContainsKey(key))
            {
                Add(key, new Dictionary<T2, T3>());
            }
            Dictionary<T2, T3> subDictionary;
            TryGetValue(key, out subDictionary);
            return subDictionary;
        }
    }

    /// <summary>
    /// Checks both keys without adding anything, and returns false when the outer key is absent.
    /// </summary>
    public bool ContainsKey(T1 key1, T2 key2)
    {
        Dictionary<T2, T3> subDictionary;
        TryGetValue(key1, out subDictionary);
        if(subDictionary == null)
        {
            return false;
        }
        return subDictionary.ContainsKey(key2);
    }
}
