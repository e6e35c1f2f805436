using UnityEngine;

/// <summary>
/// A derivable, generic singleton for Unity components,
/// so that static Instance properties can easily
/// be implemented.
/// Singleton gets created in the first call and cannot be destroyed.
/// </summary>
/// <typeparam name="T">The singleton type</typeparam>
public class MonoSingleton<T>: MonoBehaviour where T : MonoSingleton<T> {
    private static object _lock = new object(); // For thread safety

    private static T _instance;

    private static bool applicationIsQuitting = false;

    // This way scenes can make basic assumptions without checking for the requested subsystem existing
    public static void EnsureInstantiated()
    {
        // Reading Instance is enough to find or create the component.
        var ignoreRetval = Instance;
    }

    public static bool IsInstantiated
    {
        get
        {
            if (_instance == null)
            {
                // Unlike Instance, this never creates an object; it only finds and caches one
                // already in the scene.
                var instances = FindObjectsOfType(typeof(T));
                if (instances.Length > 0)
                {
                    _instance = (T)instances[0];
                }
                if (instances.Length > 1)
                {
                    Debug.LogError("MonoSingleton: Multiple singletons in the scene - fix this!");
                    return _instance != null;
                }
            }
            return _instance != null;
        }
    }

    public static T Instance
    {
        get
        {
            // Once any singleton of this type is destroyed, Instance returns null for good, so
            // callers during teardown must handle null.
            if (applicationIsQuitting) {
                Debug.LogWarning("Singleton: Instance '" + typeof(T) + "' already destroyed on application quit.");
                return null;
            }

            lock(_lock)
            {
                if(_instance == null)
                {
                    // Search for existing instance.
                    var instances = FindObjectsOfType(typeof(T));
                    if (instances.Length > 0)
                        _instance = (T)instances[0];
                    if (instances.Length > 1)
                    {
                        Debug.LogError("MonoSingleton: Multiple singletons in the scene - fix this!");
                        // With duplicates, the first one found is kept and no object is made
                        // persistent.
                        return _instance;
                    }

                    // Create new instance if one doesn't already exist.
                    if (_instance == null)
                    {
                        // Need to create a new GameObject to attach the singleton to.
                        var singletonObject = new GameObject();
                        // AddComponent runs Awake straight away, before the name is set and
                        // DontDestroyOnLoad is called.
                        _instance = singletonObject.AddComponent<T>();
                        singletonObject.name = "(singleton) " + typeof(T);

                        // Make instance persistent.
                        DontDestroyOnLoad(singletonObject);
                    }
                }

                return _instance;
            }
        }
    }

    public virtual void OnDestroy () {
        // Any destroy counts, including one not caused by quitting, and it blocks later access for
        // this T.
        applicationIsQuitting = true;
    }
    
    void OnApplicationQuit()
    {
        var behaviours = FindObjectsOfType<MonoBehaviour>();

        foreach (var mb in behaviours)
        {
            // Disables every behaviour on quit unless its class carries
            // ExcludeFromBruteForceDisableAttribute; attributes on base classes are not checked.
            if (mb.GetType().GetCustomAttributes(typeof(ExcludeFromBruteForceDisableAttribute), false).Length == 0)
            {
                mb.enabled = false;
            }
        }
    }
}
