using UnityEngine;

/// <summary>
/// An item in a scene that quests and control flows can find by key, activate and interact with.
/// </summary>
public interface IImportantItem
{
    string key { get; }
    int Key { get; }
    Vector3 Position { get; }
    Quaternion Rotation { get; }
    GameObject GameObject { get; }
    void OnActivate();
    void OnDeactivate();
    void OnInteract();
    void SetAnimatorProperty(string name, bool value);
}
