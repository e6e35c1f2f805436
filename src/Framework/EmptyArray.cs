/*
 * Holds one shared zero-length array per element type, so callers can reuse it instead of
 * allocating a new one.
 */
using UnityEngine;

namespace Framework
{
    public static class EmptyArray<T>
    {
        public static readonly T[] value = new T[0];
    }
}
