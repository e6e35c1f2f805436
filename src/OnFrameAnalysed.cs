/// <summary>
/// Callback carrying source time, homography success, rough and fine match counts, and the saved
/// matched points.
/// </summary>
public delegate void OnFrameAnalysed(ulong sourceTime, bool homographySuccess, uint matchedPointsRough, uint matchedPointsFine, float[] savedMatchedPoints);
