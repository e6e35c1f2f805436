/*
 * A Unity-serialisable wrapper around an int id that converts to and from int implicitly. Names
 * are resolved through UidData.Instance, which reads the upper 16 bits as the category id and the
 * lower 16 bits as the entry within it.
 */
using Framework;
using UnityEngine;
using Newtonsoft.Json.Linq;

[System.Serializable]
public struct Uid
{
    [SerializeField]
    private int value;

    /// <summary>
    /// The value 0; GetUid and UidData.TryGetUid return it when no match is found.
    /// </summary>
    public static readonly Uid InvalidUid = 0;

    public int Value { get { return this.value; } }

    private Uid(int value)
    {
        this.value = value;
    }

    public static implicit operator Uid(int value)
    {
        return new Uid(value);
    }

    public static implicit operator int(Uid uid)
    {
        return uid.value;
    }

    /// <summary>
    /// Can return null when the uid's category or entry is not loaded.
    /// </summary>
    public override string ToString()
    {
        return UidData.Instance.GetUidName(this);
    }

    public static Uid GetUid(string categoryName, string uidName)
    {
        return UidData.Instance.GetUid(categoryName, uidName);
    }
}
