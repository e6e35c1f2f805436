/// <summary>
/// Callback carrying a source time and a category name.
/// </summary>
public delegate void OnObjectLost(ulong sourceTime, string categoryName);
