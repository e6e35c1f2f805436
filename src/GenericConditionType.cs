/// <summary>
/// Type of a loot or spawn condition, read by name from the data.
/// </summary>
public enum GenericConditionType
{
}
