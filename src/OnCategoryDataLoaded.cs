/// <summary>
/// Callback shape with no arguments, so handlers receive nothing beyond the call.
/// </summary>
public delegate void OnCategoryDataLoaded();
