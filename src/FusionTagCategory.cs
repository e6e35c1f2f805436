/*
 * Holds one tag category's ids, name, image size and low-resolution image path, plus optional mark
 * data. The short constructor leaves the mark lists null, the colours at their default of all
 * channels zero, and borderSize at zero. The long constructor fills every field. hasMarkData tells
 * the two cases apart by testing markPoints alone, so callers should check it before reading any
 * mark field.
 */
using System.Collections.Generic;
using UnityEngine;

public class FusionTagCategory
{
    public readonly uint id;
    public readonly uint batchId;
    public readonly string categoryName;
    public readonly uint imageWidth;
    public readonly uint imageHeight;
    public readonly string lowResImagePath;

    // Only accessed after downloading and paring category JSON
    public readonly List<Vector2> markPoints;
    public readonly List<Vector2> calibrationPoints;
    public readonly List<Color32> markPointColours;
    public readonly Color32 markColour;
    public readonly uint borderSize;
    public readonly Color32 borderColour;

    public FusionTagCategory(uint id, uint batchId, string categoryName, uint imageWidth, uint imageHeight, string lowResImagePath)
    {
        this.id = id;
        this.batchId = batchId;
        this.categoryName = categoryName;
        this.imageWidth = imageWidth;
        this.imageHeight = imageHeight;
        this.lowResImagePath = lowResImagePath;
    }

    public FusionTagCategory(uint id, uint batchId, string categoryName, uint imageWidth, uint imageHeight, string lowResImagePath, List<Vector2> markPoints, List<Vector2> calibrationPoints,
        List<Color32> markPointColours, Color32 markColour, uint borderSize, Color32 borderColour)
    {
        this.id = id;
        this.batchId = batchId;
        this.categoryName = categoryName;
        this.imageWidth = imageWidth;
        this.imageHeight = imageHeight;
        this.lowResImagePath = lowResImagePath;

        this.markPoints = markPoints;
        this.calibrationPoints = calibrationPoints;
        this.markPointColours = markPointColours;
        this.markColour = markColour;
        this.borderSize = borderSize;
        this.borderColour = borderColour;
    }

    public bool hasMarkData()
    {
        // A category built with the long constructor but given a null markPoints list also reports
        // that it has no mark data.
        return markPoints != null;
    }
}
