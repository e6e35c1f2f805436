/*
 * A trigger volume that, when a collider with a trigger list enters, adds itself to that list and
 * enables its child objects, and reverses both on exit. GameTriggerList keeps those triggers in a
 * linked list whose nodes come from a shared pool and are returned to it.
 */
using Framework;
using UnityEngine;
using System.Collections.Generic;

public class GameTrigger : MonoBehaviour {
    #region Unity Messages

    public virtual void OnTriggerEnter(Collider collider) {
        var tlist = GameCoreClient.TriggerList(collider);
        // Colliders for which GameCoreClient returns no list are ignored, and the children stay as
        // they are.
        if (tlist != null) {
            tlist.Add(this);
            gameObject.EnableChildren(true);
        }
    }

    public virtual void OnTriggerExit(Collider collider) {
        var tlist = GameCoreClient.TriggerList(collider);
        if (tlist != null) {
            tlist.Remove(this);
            gameObject.EnableChildren(false);
        }
    }

    #endregion
}

[System.Serializable]
public class GameTriggerList {
    public readonly LinkedList<GameTrigger> list = new LinkedList<GameTrigger>();

    public void Add(GameTrigger script) {
        // Duplicate adds are skipped. Contains walks the whole list, so each add and remove is
        // linear in its length.
        if (Contains(script) == false) {
            LinkedListNode<GameTrigger> node = GameCoreClient.GameTriggerPool.Allocate();
            node.Value = script;
            list.AddLast(node);
        }
    }

    public void Remove(GameTrigger script) {
        LinkedListNode<GameTrigger> node = list.Find(script);
        if (node != null) {
            list.Remove(node);
            // The node goes back to the pool only after it is unlinked from this list.
            GameCoreClient.GameTriggerPool.Free(node);
        }
    }

    public bool Contains(GameTrigger script) {
        return list.Find(script) != null;
    }

    public void Teleport(Collider collider, Vector3 position) {
        collider.attachedRigidbody.position = position;
    }
}
