/*
 * Holds the active and inactive icon asset for each POI kind in one asset under Resources, loaded
 * on first use. The icons list is indexed by the POI value cast to int, so its order must match
 * the enum.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PointOfInterestIcons : ScriptableObject
{
    [Serializable]
    public class Icon
    {
        public UnityEngine.Object active;
        public UnityEngine.Object inactive;
    }

    private static PointOfInterestIcons allIcons;

    private static PointOfInterestIcons Instance
    {
        get
        {
            if (allIcons == null)
            {
                // If the asset is missing, allIcons stays null, so every later call retries the
                // load and returns null.
                allIcons = Resources.Load<PointOfInterestIcons>("PointOfInterestIcons");
            }
            return allIcons;
        }
    }

    public List<Icon> icons = new List<Icon>();

    public static UnityEngine.Object Asset(POI poi, bool isActive)
    {
        if (isActive)
        {
            return ActiveAsset(poi);
        }
        return InactiveAsset(poi);
    }

    public static UnityEngine.Object ActiveAsset(POI poi)
    {
        PointOfInterestIcons instance = Instance;
        if (instance == null)
        {
            return null;
        }
        // A POI value past the end of the list throws. For example, a value of 5 with only 5
        // entries is out of range.
        return instance.icons[(int)poi].active;
    }

    public static UnityEngine.Object InactiveAsset(POI poi)
    {
        PointOfInterestIcons instance = Instance;
        if (instance == null)
        {
            return null;
        }
        return instance.icons[(int)poi].inactive;
    }
}
