/// <summary>
/// Parameterless callback shape that passes no data to its handler.
/// </summary>
public delegate void OnCardChecksumFailed();
