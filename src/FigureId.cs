using Framework;

/// <summary>
/// The id of a toy figure, as its base reports it; sent over the network like any FusableId.
/// </summary>
[System.Serializable]
public class FigureId : FusableId
{
  public FigureId() : base() {}

  private FigureId(ulong rawId) : base(rawId) {}

  /// <summary>
  /// Hides the base INVALID so the sentinel has the derived type.
  /// </summary>
  public static readonly new FigureId INVALID = new FigureId(FusableId.INVALID.Id);

  public static FigureId FromRawId(string rawId)
  {
    var fusableId = FusableId.CreateFusableId(rawId);
    // A string that cannot be parsed gives null, not INVALID.
    if (fusableId == null)
      return null;

    return FromFusableId(fusableId);
  }

  public static FigureId FromFusableId(FusableId fusableId)
  {
    if (fusableId == FusableId.INVALID)
      return INVALID;

    return new FigureId(fusableId.Id);
  }
}
