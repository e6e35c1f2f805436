using Framework;
using System;
using UnityEngine;

[SpreadsheetBindable, Serializable]
public class MaxFragmentRanges
{
    // Pairings for random range of fragment counts
    public int proceduralMin;
    public int proceduralMax;

    public int specialMin;
    public int specialMax;

    public int GetRandomValue(CorestoneItem.CorestoneType Type, bool IsSpecial)
    {
        //Full size procedural values for warstones
        if (Type == CorestoneItem.CorestoneType.WarStone)
        {
            // Range bounds are passed straight to RandomNumber.Range.
            return IsSpecial ? RandomNumber.Range(specialMin, specialMax) : RandomNumber.Range(proceduralMin, proceduralMax);
        }

        //Half size procedural values for non-warstones
        return IsSpecial ? RandomNumber.Range(specialMin >> 1, specialMax >> 1) : RandomNumber.Range(proceduralMin >> 1, proceduralMax >> 1);
    }
}
