/*
 * Tags a field or parameter with a uid category name; as a PropertyAttribute it can be read by
 * editor property drawers.
 */
using UnityEngine;

[System.AttributeUsage(System.AttributeTargets.Field | System.AttributeTargets.Parameter)]
public class UidAttribute : PropertyAttribute
{
    public string categoryName;

    public UidAttribute(string categoryName)
    {
        this.categoryName = categoryName;
    }
}
