/*
 * Spawns ability effect objects around a character and keeps track of them per source character.
 * CreateObject works out an angle and distance for each object from the spawn settings.
 * FindSafeSpawnPosition then pulls each point back toward the origin until a capsule test is
 * clear. _CreateObject instantiates the object, records it in that source's list and per-asset
 * count, and destroys the same-asset instance with the least remaining time once the count goes
 * over its maximum. Dereference removes a handler and returns an empty list to the pool. The
 * per-source lists are pooled objects, and PoolReset clears them for reuse.
 */
using Framework;
using System.Collections.Generic;
using UnityEngine;

public class ModuleEffectObjectList : IObjectPoolItem
{
    /// <summary>
    /// All live handlers for one source character, across all asset IDs.
    /// </summary>
    public List<ModuleEffectObjectHandler> m_ObjectList;
    /// <summary>
    /// Maps an asset ID to the number of live instances of it. This is compared against the
    /// handler's m_MaxInstances.
    /// </summary>
    public Dictionary<int, int> m_CountLookUp;

    public ModuleEffectObjectList()
    {
        m_ObjectList = new List<ModuleEffectObjectHandler>(32);
        m_CountLookUp = new Dictionary<int, int>(32);
    }

    public void PoolReset()
    {
        m_ObjectList.Clear();
        m_CountLookUp.Clear();
    }
}

[System.Serializable]
public class ModuleEffectObjectManager
{
    private ObjectPool<ModuleEffectObjectList> m_ModuleEffectObjectListPool;
    /// <summary>
    /// Holds an entry only while the source still has at least one tracked object, because
    /// Dereference removes and frees the list when it empties.
    /// </summary>
    private Dictionary<ControllableCharacterBase, ModuleEffectObjectList> m_ModuleEffectObjects;

    public ModuleEffectObjectManager()
    {
        m_ModuleEffectObjectListPool = new ObjectPool<ModuleEffectObjectList>(32);
        m_ModuleEffectObjects = new Dictionary<ControllableCharacterBase, ModuleEffectObjectList>(64);
    }

    /// <summary>
    /// Samples 11 points from the desired position back toward Origin in steps of a tenth of the
    /// offset. For example, an offset of 5 samples at 5.1, 4.6, and so on down to 0.1 from Origin.
    /// Each point is dropped to the floor found from one unit above it, then a 0.39 radius capsule
    /// from it to Origin is tested against terrain and nav-mesh walls. The first clear point wins.
    /// If none is clear, SourcePosition is returned.
    /// </summary>
    private Vector3 FindSafeSpawnPosition(Vector3 Position, Vector3 Origin, Vector3 SourcePosition)
    {
        Vector3 safePosition = SourcePosition; //Fallback is the source position, player position is safe
        Vector3 offsetDir = Position - Origin; //Direction of spawn
        float magnitude = offsetDir.magnitude;
        offsetDir.Normalize();
        Position += offsetDir * 0.1f; //0.1f is to make sure the line cast direction is a valid number
        Vector3 positionStep = offsetDir * (magnitude / 10f); //Shorten by a tenth till we find a safe spawn position
        for (int i = 10; i >= 0; --i, Position -= positionStep)
        {
            Vector3 spawnPosition = Position + Vector3.up;
            spawnPosition = spawnPosition.WithY(PhysicsUtil.GetFloorHeightWithCeilingFirst(spawnPosition, Layers.TerrainMask));

            // Both capsule ends are lifted one unit so the test does not hit the floor under the
            // sample or under Origin.
            Vector3 startPosition = spawnPosition + Vector3.up;
            Vector3 endPosition = Origin + Vector3.up;

            if (!PhysicsUtil.CheckCapsule(startPosition, endPosition, 0.39f, Layers.TerrainMask | Layers.NavMeshWallsMask))
            {
                safePosition = spawnPosition;
                break;
            }
        }
        return safePosition;
    }

    public void CreateObject(CreateObjectInfo _CreateObjectInfo, Ability SourceAbility, ControllableCharacterBase Source, Vector3 OriginPosition, Quaternion OriginRotation, int NumToCreate)
    {
        int objectToCreate = _CreateObjectInfo.m_ObjectToCreate;

        // Only the yaw of OriginRotation is used, so pitch and roll do not affect placement.
        float originAngle = OriginRotation.eulerAngles.y;

        for (int i = 0; i < NumToCreate; ++i)
        {
            float angle = 0.0f;
            float distance = 0.0f;

            switch (_CreateObjectInfo.m_SpawnType)
            {
                case CreateObjectInfo.SpawnType.EvenlySpaced:
                    angle = originAngle - (_CreateObjectInfo.m_AngleRange * 0.5f);
                    // For a full circle the span is split into NumToCreate parts so the first and
                    // last objects do not overlap. Otherwise it is split into NumToCreate-1 parts
                    // so both ends of the range are used. For example, a range of 90 with 3
                    // objects at yaw 0 gives -45, 0 and 45. A range of 360 with 4 objects gives
                    // -180, -90, 0 and 90.
                    int denom = (_CreateObjectInfo.m_AngleRange > 359.0f ? NumToCreate : NumToCreate - 1);
                    // With one object and a range of 359 or less, denom is 0 and the object stays
                    // at the start of the range, originAngle minus half the range.
                    if (denom > 0)
                        angle += (_CreateObjectInfo.m_AngleRange / denom) * i;
                    distance = _CreateObjectInfo.m_MinMaxDistance.GetRandomFloatValue();
                    break;
                case CreateObjectInfo.SpawnType.Random:
                    // Random spread is uniform within plus or minus half the range around the
                    // origin yaw, with an independent random distance for each object.
                    angle = originAngle + RandomNumber.Range(-_CreateObjectInfo.m_AngleRange * 0.5f, _CreateObjectInfo.m_AngleRange * 0.5f);
                    distance = _CreateObjectInfo.m_MinMaxDistance.GetRandomFloatValue();
                    break;
            }

            // A spawn type not handled above leaves the distance at 0, so the object is placed at
            // the origin.
            Quaternion randomRotation = Quaternion.Euler(0.0f, angle, 0.0f);
            Vector3 desiredPositionOffset = (randomRotation * Vector3.forward) * distance;
            Vector3 spawnPosition = FindSafeSpawnPosition(OriginPosition + desiredPositionOffset, OriginPosition, Source.transform.position);

            _CreateObject(objectToCreate, Source, spawnPosition, SourceAbility);
        }
    }

    private void _CreateObject(int AssetID, ControllableCharacterBase Source, Vector3 OriginPosition, Ability SourceAbility)
    {
        // Create the object
        PooledItemHandler itemHandler = GameCoreClient.PoolInstantiate(AssetID, OriginPosition, Quaternion.identity, true);

        if (itemHandler == null)
        {
            Debug.LogError("Failed to instance module effect object " + AssetID);
            return;
        }

        ModuleEffectObjectHandler _ObjectHandler = itemHandler.GetComponent<ModuleEffectObjectHandler>();

        if (_ObjectHandler == null)
        {
            Debug.LogError("Failed to find ModuleEffectObjectHandler on module effect object " + AssetID);
            // The new instance is destroyed when it lacks the handler, so it is never tracked.
            UnityEngine.Object.DestroyImmediate(itemHandler.gameObject);
            return;
        }

        // Parenting and Initialise happen before tracking, so a failed spawn never enters the
        // lists.
        itemHandler.transform.SetParent(GameCoreClient.InstancedObjectRoot);
        _ObjectHandler.Initialise(AssetID, Source, SourceAbility);

        // Add it to the list
        ModuleEffectObjectList _List;
        if (!m_ModuleEffectObjects.TryGetValue(Source, out _List))
        {
            _List = AllocateModuleEffectObjectList();
            m_ModuleEffectObjects.Add(Source, _List);
        }

        _List.m_ObjectList.Add(_ObjectHandler);
        // The new object is counted before the limit check, so the limit is exceeded as soon as
        // the count reaches m_MaxInstances + 1.
        _List.m_CountLookUp.Increment(AssetID, 1);

        int count = _List.m_CountLookUp[AssetID];
        if (count > _ObjectHandler.m_MaxInstances)
        {
            // Find the oldest one, destroy it
            ModuleEffectObjectHandler _OldestObject = null;
            // An instance whose remaining time is 9999 or more is never chosen. The new object is
            // part of the scan, so it can be the one destroyed.
            float lowestRemainingTime = 9999.0f;

            int numObjects = _List.m_ObjectList.Count;
            for (int i = 0; i < numObjects; ++i)
            {
                // Entries that are destroyed or disabled stay in the list until dereferenced, so
                // they are skipped here.
                if (NullOrDestroyed.IsDestroyedOrDisabled(_List.m_ObjectList[i]))
                    continue; // Ignore entries that are already destroyed or disabled
                if (_List.m_ObjectList[i].AssetID() != AssetID)
                    continue;

                if (_List.m_ObjectList[i].RemainingTime() < lowestRemainingTime)
                {
                    lowestRemainingTime = _List.m_ObjectList[i].RemainingTime();
                    _OldestObject = _List.m_ObjectList[i];
                }
            }

            if (_OldestObject != null)
                _OldestObject.DestroyObject();
        }
    }

    public void Dereference(ModuleEffectObjectHandler _ModuleEffectObjectHandler)
    {
        ModuleEffectObjectList _List;
        // Uses the handler's Source() as the key, so it must match the source the object was
        // registered under.
        if (!m_ModuleEffectObjects.TryGetValue(_ModuleEffectObjectHandler.Source(), out _List))
        {
            Debug.Log("Failed to find entry for " + _ModuleEffectObjectHandler.ToString() + " in ModuleEffectObjectManager!");
            return;
        }

        _List.m_ObjectList.Remove(_ModuleEffectObjectHandler);
        _List.m_CountLookUp.Decrement(_ModuleEffectObjectHandler.AssetID(), 1);

        // An empty list goes back to the pool and the source key is dropped. The next spawn for
        // that source then allocates a fresh list.
        if (_List.m_ObjectList.Count == 0)
        {
            m_ModuleEffectObjects.Remove(_ModuleEffectObjectHandler.Source());
            FreeModuleEffectObjectList(_List);
        }
    }

    public ModuleEffectObjectList AllocateModuleEffectObjectList()
    {
        return m_ModuleEffectObjectListPool.Allocate();
    }

    public void FreeModuleEffectObjectList(ModuleEffectObjectList Instance)
    {
        m_ModuleEffectObjectListPool.Free(Instance);
    }

    public void RemoveAllObjectsFromSource(ControllableCharacterBase Source, bool ApplyExpireModules)
    {
        ModuleEffectObjectList _List;
        if (!m_ModuleEffectObjects.TryGetValue(Source, out _List))
        {
            return;
        }

        int numObjects = _List.m_ObjectList.Count;
        // Iterating from the end keeps the lower indices valid if RemoveObject causes entries to
        // be removed from this list.
        for (int i = numObjects - 1; i >= 0; --i)
        {
            _List.m_ObjectList[i].RemoveObject(ApplyExpireModules);
        }
    }
}
