/*
 * Static registry of live points of interest, kept both as one set of all items and as one set per
 * POI kind. Register and UnRegister keep the two in step, and Category copies one kind into a
 * shared list.
 */
using System.Collections.Generic;

public sealed class PointsOfInterest
{
    private static HashSet<IPOI> allItems = new HashSet<IPOI>();
    private static Dictionary<POI, HashSet<IPOI>> categorisedItems =
            new Dictionary<POI, HashSet<IPOI>>();

    private static List<IPOI> reusableList = new List<IPOI>(16);

    public static void Reset()
    {
        // Drops all registrations by replacing both collections rather than clearing them.
        allItems = new HashSet<IPOI>();
        categorisedItems = new Dictionary<POI, HashSet<IPOI>>();
    }

    public static void Register(IPOI item)
    {
        allItems.Add(item);

        HashSet<IPOI> setOfPOITypes;
        POI POIType = item.POIType;
        if (!categorisedItems.TryGetValue(POIType, out setOfPOITypes))
        {
            setOfPOITypes = new HashSet<IPOI>();
            categorisedItems.Add(POIType, setOfPOITypes);
        }
        // HashSets ignore duplicates, so registering the same item twice has no further effect.
        setOfPOITypes.Add(item);
    }

    public static void UnRegister(IPOI item)
    {
        allItems.Remove(item);

        HashSet<IPOI> setOfPOITypes;
        POI POIType = item.POIType;
        // Removal looks in the set for the item's current POIType, and an unregistered kind is
        // simply skipped.
        if (categorisedItems.TryGetValue(POIType, out setOfPOITypes))
        {
            setOfPOITypes.Remove(item);
        }
    }

    public static List<IPOI> Category(POI type)
    {
        // The same list is returned by every call and cleared by the next one, so callers must
        // copy it before calling again. An unknown kind gives an empty list.
        reusableList.Clear();

        HashSet<IPOI> setOfPOITypes;
        if (categorisedItems.TryGetValue(type, out setOfPOITypes))
        {
            foreach (IPOI POIType in setOfPOITypes)
            {
                reusableList.Add(POIType);
            }
        }

        return reusableList;
    }
}
