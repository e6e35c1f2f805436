/*
 * Collects components of type T by walking every root object's hierarchy. The scene overload
 * returns an empty list for an unloaded scene. The other overload joins the results of all loaded
 * scenes in SceneManager index order.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Framework
{
    public sealed class RuntimeSceneUtil
    {
        public static List<T> GetComponents<T>(Scene scene, bool includeInactive)
        {
            List<T> tRes = new List<T>();
            if (scene.isLoaded)
            {
                // One scratch list is cleared and refilled for each root object, and its contents
                // are then copied into tRes.
                List<T> newRes = new List<T>();
                GameObject[] rootObjs = scene.GetRootGameObjects();
                for (int i = 0; i < rootObjs.Length; i++)
                {
                    newRes.Clear();
                    rootObjs[i].GetComponentsInChildren(includeInactive, newRes);
                    tRes.AddRange(newRes);
                }
            }
            return tRes;
        }

        public static List<T> GetComponents<T>(bool includeInactive)
        {
            List<T> tRes = new List<T>();
            for (int i = 0; i < SceneManager.sceneCount; i++)
            {
                Scene scene = SceneManager.GetSceneAt(i);
                if (scene.isLoaded)
                {
                    tRes.AddRange(GetComponents<T>(scene, includeInactive));
                }
            }
            return tRes;
        }
    }
}
