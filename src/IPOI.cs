using UnityEngine;

/// <summary>
/// A point of interest shown on the map.
/// </summary>
public interface IPOI
{
    POI POIType { get; }
    Vector3 Position { get; }
    int Label { get; }
    bool IsPOIActive { get; }
    bool OnPOIClicked();
}
