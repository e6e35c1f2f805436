/*
 * Polls the loaded scenes on a coroutine, indexes each game object in them by instance id, and
 * pushes the list of loaded scenes to the onSceneUpdated delegate and a JSON snapshot of a chosen
 * object to each object subscriber. Start launches ProcessScene, which loops forever: each pass
 * clears the id index, does nothing more while onSceneUpdated has no handlers, and otherwise walks
 * each loaded scene recursively into sceneObjectsById and then notifies. SubscribeToGameObject
 * only accepts ids found in that index, so a subscription can only succeed after a pass that ran
 * with onSceneUpdated set. Object snapshots come from GetComponentJson, built from the Transform
 * plus the public or SerializeField fields of each MonoBehaviour.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Framework
{
    /// <summary>
    /// Streams information about a scene to subscribers as JSON
    /// </summary>
    public class JsonSceneHierarchy : MonoSingleton<JsonSceneHierarchy>
    {
        /// <summary>
        /// Subscriber to be notified when the active scene changes
        /// </summary>
        public Action<List<Scene>> onSceneUpdated;

        /// <summary>
        /// Caches the current scene structure as json
        /// This is update in the background
        /// </summary>
        private JArray sceneRoot = new JArray();

        /// <summary>
        /// The loaded scenes recorded on the last update
        /// </summary>
        private List<Scene> sceneHierarchy = new List<Scene>();

        /// <summary>
        /// Mapping from subscriber to the gameObject id they are interested in
        /// </summary>
        private Dictionary<Action<JContainer>, int> gameObjectSubscriptions;

        /// <summary>
        /// Cache of game objects which can be currently looked up directly for inspection
        /// </summary>
        private Dictionary<int, GameObject> sceneObjectsById;

        /// <summary>
        /// Both dictionaries must exist before the coroutine from Start first clears them; Awake
        /// runs before Start, so that order holds.
        /// </summary>
        private void Awake()
        {
            gameObjectSubscriptions = new Dictionary<Action<JContainer>, int>();
            sceneObjectsById = new Dictionary<int, GameObject>();
        }

        private void Start()
        {
            StartCoroutine(ProcessScene());
        }

        /// <summary>
        /// Starts tracking the game object retrieved for the instanceId, which will be provided as json 
        /// to the subscriber.
        /// </summary>
        /// <param name="subscriber">The subscriber to callback on each update for the provided gameObject instanceId</param>
        /// <param name="instanceId">The ginstanceId of the gameObject to subscribe to the status of</param>
        public void SubscribeToGameObject(Action<JContainer> subscriber, int instanceId)
        {
            // Unknown ids are ignored and the subscriber is never called; the index is emptied at
            // the top of every pass and stays empty while onSceneUpdated has no handlers, so
            // lookups only succeed once a pass has run with a handler set.
            if (sceneObjectsById.TryGetValue(instanceId, out var go))
            {
                // A subscriber watches one object at a time; subscribing again replaces its
                // previous id instead of throwing on a duplicate key.
                if (gameObjectSubscriptions.ContainsKey(subscriber))
                {
                    gameObjectSubscriptions.Remove(subscriber);
                }

                gameObjectSubscriptions.Add(subscriber, instanceId);

                // Send current state immediately
                subscriber(GetComponentJson(go));
            }
        }

        /// <summary>
        /// Removes the provided subscriber as a subscriber from inspecting any game object.
        /// </summary>
        /// <param name="subscriber">The subscriber to remove from any game object inspection subscriptions</param>
        public void UnsubscribeFromGameObject(Action<JContainer> subscriber)
        {
            // Unknown subscribers are ignored, so repeated calls do nothing further.
            if (gameObjectSubscriptions.ContainsKey(subscriber))
            {
                gameObjectSubscriptions.Remove(subscriber);
            }
        }

        private IEnumerator ProcessScene()
        {
            while (true)
            {
                // Every pass starts from an empty index, so objects destroyed since the last pass
                // drop out and their subscriptions are removed further down.
                sceneRoot.Clear();
                sceneHierarchy.Clear();
                sceneObjectsById.Clear();

                // With no handlers the pass waits one frame and retries with the index left empty;
                // once a handler is set, the next frame runs a full pass.
                if (onSceneUpdated == null || onSceneUpdated.GetInvocationList().Length == 0)
                {
                    yield return null;
                    continue;
                }

                // Only loaded scenes are indexed and passed on; a scene still loading is skipped
                // until a later pass.
                for (int i = 0; i < SceneManager.sceneCount; i++)
                {
                    Scene scene = SceneManager.GetSceneAt(i);
                    if (!scene.isLoaded)
                    {
                        continue;
                    }

                    foreach (GameObject go in scene.GetRootGameObjects())
                    {
                        RecordGameObjectIds(go);
                    }

                    sceneHierarchy.Add(scene);
                }

                // The same list instance is handed over on every pass and cleared at the start of
                // the next, so a handler that keeps it will see it change.
                onSceneUpdated(sceneHierarchy);

                // Send individual game object updates
                foreach (KeyValuePair<Action<JContainer>, int> entry in gameObjectSubscriptions.ToArray())
                {
                    // Looping over a ToArray copy lets entries be removed inside the loop without
                    // breaking the enumerator. An id missing from the fresh index means the object
                    // is gone or no longer in a loaded scene, so the subscription is dropped
                    // without telling the subscriber.
                    if (sceneObjectsById.TryGetValue(entry.Value, out var go))
                    {
                        entry.Key(GetComponentJson(go));
                    }
                    else
                    {
                        gameObjectSubscriptions.Remove(entry.Key);
                    }
                }

                // WaitForSeconds counts scaled game time, so full passes repeat every 5 seconds of
                // Time.timeScale-adjusted time.
                yield return new WaitForSeconds(5);
            }
        }

        private void RecordGameObjectIds(GameObject go)
        {
            // Instance ids are unique among live objects, so Add meets no duplicate within one
            // pass; enumerating a Transform includes inactive children, so they are indexed too.
            sceneObjectsById.Add(go.GetInstanceID(), go);

            foreach (Transform child in go.transform)
            {
                RecordGameObjectIds(child.gameObject);
            }
        }

        /// <summary>
        /// Produces {name, isActive, tag, layer, components}, where components maps one key per
        /// component to an object of its field values.
        /// </summary>
        public JObject GetComponentJson(GameObject go)
        {
            JObject goJobject = new JObject(
                new JProperty("name", go.name),
                new JProperty("isActive", go.activeSelf),
                new JProperty("tag", go.tag),
                new JProperty("layer", LayerMask.LayerToName(go.layer))
            );

            JObject componentsJObject = new JObject();
            goJobject.Add("components", componentsJObject);

            // Transform is written by hand from world position, world rotation as Euler angles and
            // local scale, because the MonoBehaviour loop below never reaches it.
            JObject transformJObject = new JObject(    
                new JProperty("Position", SerialiseUnityValue(go.transform.position)),
                new JProperty("Rotation", SerialiseUnityValue(go.transform.rotation.eulerAngles)),
                new JProperty("Scale", SerialiseUnityValue(go.transform.localScale))
            );
            componentsJObject.Add("Transform", transformJObject);

            foreach (MonoBehaviour component in go.GetComponents<MonoBehaviour>())
            {
                JObject fieldCollectionJObject = new JObject();
                foreach (FieldInfo field in component.GetType().GetFieldsIncludingInheritedPrivate())
                {
                    // Static and const fields belong to the type, not this instance, so they are
                    // skipped.
                    if (field.IsStatic || field.IsLiteral)
                    {
                        continue;
                    }

                    // Only public fields or fields marked SerializeField, including inherited
                    // ones, are kept.
                    var hasSerializeField = field.GetCustomAttributes(typeof(SerializeField), true).Length > 0;
                    if (!field.IsPublic && !hasSerializeField)
                    {
                        continue;
                    }

                    // Fields of any other type, such as lists or plain classes, are left out
                    // rather than passed to SerialiseUnityValue.
                    if (!CanSerializeType(field.FieldType))
                    {
                        continue;
                    }

                    var value = field.GetValue(component);
                    // A C# null is written as an empty string, not JSON null; destroyed Unity
                    // objects are not C# null and are handled inside SerialiseUnityValue instead.
                    fieldCollectionJObject.Add(new JProperty(field.Name, value == null ? string.Empty : SerialiseUnityValue(value)));
                }

                string componentKey = component.GetType().Name;
                // Several components of one type would collide as keys: the first stays "Mover",
                // the second becomes "Mover (2)", the third "Mover (3)", and so on.
                for (int n = 2; componentsJObject.Property(componentKey) != null; n++)
                {
                    componentKey = component.GetType().Name + " (" + n + ")";
                }

                componentsJObject.Add(componentKey, fieldCollectionJObject);
            }

            return goJobject;
        }

        private object SerialiseUnityValue(object unityValue)
        {
            // The checks run in order: primitives and strings pass through unchanged, GameObjects
            // and Components collapse to their name, and anything else, such as a Vector3 or
            // Quaternion, becomes {"type": "Vector3", "val": ...} with val produced by
            // JObject.FromObject.
            if (unityValue.GetType().IsPrimitive)
            {
                return unityValue;
            }

            if (unityValue.GetType() == typeof(string))
            {
                return unityValue;
            }

            if (unityValue.GetType() == typeof(GameObject))
            {
                if (((GameObject) unityValue).IsNullOrDestroyed())
                {
                    return string.Empty;
                }

                return ((GameObject) unityValue).name;
            }

            if (typeof(Component).IsAssignableFrom(unityValue.GetType()))
            {
                // Unity overloads == so a destroyed Component compares equal to null; such
                // references become an empty string instead of reading the name of a destroyed
                // object.
                if ((Component) unityValue == null)
                {
                    return string.Empty;
                }

                return ((Component) unityValue).name;
            }

            var serialisedObject = JObject.FromObject(unityValue);
            return new JObject(
                new JProperty("type", unityValue.GetType().Name),
                new JProperty("val", serialisedObject)
            );
        }

        /// <summary>
        /// Acts as the list of field types GetComponentJson will write; a Component subtype check
        /// also admits MonoBehaviour and Transform references.
        /// </summary>
        private bool CanSerializeType(Type type)
        {
            if (type.IsPrimitive)
            {
                return true;
            }

            if (type == typeof(string))
            {
                return true;
            }

            if (type == typeof(Vector2))
            {
                return true;
            }

            if (type == typeof(Vector3))
            {
                return true;
            }

            if (type == typeof(Quaternion))
            {
                return true;
            }

            if (type == typeof(GameObject))
            {
                return true;
            }

            if (typeof(Component).IsAssignableFrom(type))
            {
                return true;
            }

            return false;
        }
    }
}
