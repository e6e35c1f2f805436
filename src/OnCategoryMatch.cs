/// <summary>
/// Callback carrying a source time, a category name and a homography as a double array.
/// </summary>
public delegate void OnCategoryMatch(ulong sourceTime, string categoryName, double[] homography);
