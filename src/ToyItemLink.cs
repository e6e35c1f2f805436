/*
 * Stores two unsigned IDs and an item ID, each zero by default.
 */
using UnityEngine;

public class ToyItemLink
{
    public uint m_groupId = 0;
    public uint m_modelId = 0;

    [Item]
    public int m_ItemID = 0;

    public ToyItemLink()
    {            
    }
}
