/*
 * Serialisable wrappers holding just a name, for asset and scene references.
 */
using System;

[Serializable]
public class AssetEntry
{
    public string name;
}

[Serializable]
public class SceneEntry
{
    public string name;
}
