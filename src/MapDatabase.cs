/*
 * Holds map and mini-game definitions keyed by integer id, loaded from a JSON data file through
 * DataHelper.Load, and answers lookups by id, by name and by loaded Unity scene. Entries are
 * stored as BaseMapDefinition and narrowed with `as` to MapDefinition or MiniGameDefinition, so a
 * typed getter returns null when the entry is the other kind. Name, scene, tutorial and dungeon
 * searches scan the whole dictionary and, where they return one result, take the first match in
 * enumeration order. Id and name misses log an error and return null; scene searches return -1.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

[Serializable]
public class MapDatabase
{
    public const string filename = "Maps";
    /// <summary>
    /// Passed to DataHelper.Load as the expected data version.
    /// </summary>
    private const int version = 1;
    [Newtonsoft.Json.JsonProperty]
    private Dictionary<int, BaseMapDefinition> maps = new Dictionary<int, BaseMapDefinition>();
    
    public BaseMapDefinition Definition(int id)
    {
        BaseMapDefinition definition = null;
        // Id 0 means "no map" and returns null without logging; any other missing id logs an error
        // and also returns null, since TryGetValue leaves definition null.
        if (id != 0 && maps.TryGetValue(id, out definition) == false)
        {
            Debug.LogError("Failed to find map: " + id);
        }
        return definition;
    }

    private BaseMapDefinition Definition(string name)
    {
        // Case-sensitive ordinal comparison; if two definitions share a name, whichever is
        // enumerated first wins.
        foreach (var map in maps)
        {
            BaseMapDefinition definition = map.Value;
            if (definition.name.Equals(name, StringComparison.Ordinal))
            {
                return definition;
            }
        }
        Debug.LogError("Failed to find map: '" + name + "'");
        return null;
    }

    public MapDefinition GetMapDefinition(int id)
    {
        // `as` yields null both for a missing id and for an id holding a MiniGameDefinition, so
        // callers cannot tell the two apart.
        return Definition(id) as MapDefinition;
    }
    
    public MapDefinition GetMapDefinition(string name)
    {
        return Definition(name) as MapDefinition;
    }

    public MiniGameDefinition GetMiniGameDefinition(int id)
    {
        return Definition(id) as MiniGameDefinition;
    }
    
    public MiniGameDefinition GetMiniGameDefinition(string name)
    {
        return Definition(name) as MiniGameDefinition;
    }

    public int GetMapID(string name)
    {
        MapDefinition map = GetMapDefinition(name);
        // -1 marks "not found"; a name that belongs to a mini-game also gives -1, because
        // GetMapDefinition narrows to MapDefinition.
        return map != null ? map.id : -1;
    }
    
    public List<MapDefinition> ActiveMapDefinitions
    {
        get
        {
            // Builds a new list on every access, keeping MapDefinition entries whose ActiveInMenu
            // bit is set; mini-games are never included.
            var maps = new List<MapDefinition>();
            foreach (var map in this.maps)
            {
                MapDefinition definition = map.Value as MapDefinition;
                if (definition != null && (definition.flags & MapDefinition.Flags.ActiveInMenu) != 0)
                {
                    maps.Add(definition);
                }
            }
            return maps;
        }
    }
    
    public List<MiniGameDefinition> MiniGameMapDefinitions
    {
        get
        {
            // A fresh list each time, holding every MiniGameDefinition with no flag filter.
            var maps = new List<MiniGameDefinition>();
            foreach (var map in this.maps)
            {
                MiniGameDefinition definition = map.Value as MiniGameDefinition;
                if (definition != null)
                {
                    maps.Add(definition);
                }
            }
            return maps;
        }
    }
    
    public static MapDatabase CreateFrom(string filename)
    {
        // Whatever DataHelper.Load returns is handed straight back, with no lookup building
        // afterwards.
        return DataHelper.Load<MapDatabase>(filename, typeof(MapDatabase).Name, null, version);
    }

    public int FindBySceneManager()
    {
        // Checks loaded scenes in SceneManager order, so with scenes A and B both loaded and both
        // known, A's id is returned.
        for (int i = 0; i < SceneManager.sceneCount; ++i)
        {
            var scene = SceneManager.GetSceneAt(i);
            int id = FindByScene(scene.name);
            if (id != -1)
            {
                return id;
            }
        }
        return -1;
    }
    
    public int FindByScene(string name)
    {
        foreach (var definition in maps)
        {
            BaseMapDefinition map = definition.Value;
            // Entries without a main scene are skipped; the dictionary key is returned, not the
            // definition's id field.
            if (map.mainScene != null && map.mainScene.name.Equals(name, StringComparison.Ordinal))
            {
                return definition.Key;
            }
        }
        return -1;
    }

#pragma warning disable 0219
    /// <summary>
    /// Returns the first MapDefinition with the IsTutorial bit and a matching race, or null when
    /// none has both.
    /// </summary>
    public MapDefinition Tutorial(CharacterRace race)
    {
        foreach (var map in maps)
        {
            MapDefinition definition = map.Value as MapDefinition;
            if (definition != null)
            {
                bool isTutorial = (definition.flags & MapDefinition.Flags.IsTutorial) != 0;
                if (isTutorial && definition.race == race)
                {
                    return definition;
                }
            }
        }
        return null;
    }
#pragma warning restore 0219

    public void GetDungeonMaps(List<int> results)
    {
        // The caller's list is cleared first, so it holds only this call's dungeon ids, taken from
        // each definition's id field.
        results.Clear();
        foreach (var map in maps)
        {
            MapDefinition definition = map.Value as MapDefinition;
            if (definition != null && definition.IsDungeon())
            {
                results.Add(definition.id);
            }
        }
    }
}

public static class MapDefinitionExt
{
    /// <summary>
    /// A null map counts as not a dungeon.
    /// </summary>
    public static bool IsDungeon(this MapDefinition map) { return map != null && (map.flags & MapDefinition.Flags.IsDungeon) != 0; }
}
