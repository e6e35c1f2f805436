// Stand-in for the Unity engine: asset bundles (none are ever loaded), the serialization callback interface, and the Scripting and Assertions namespaces.
namespace UnityEngine
{
    public sealed class AssetBundle : Object
    {
        /// <summary>
        /// Unloads nothing in this stub, unlike Unity, which frees the bundle and, when asked, its
        /// loaded objects.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects) { }
    }

    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }
}

namespace UnityEngine.Scripting
{
    [System.AttributeUsage(System.AttributeTargets.Assembly | System.AttributeTargets.Class | System.AttributeTargets.Struct | System.AttributeTargets.Enum | System.AttributeTargets.Constructor | System.AttributeTargets.Method | System.AttributeTargets.Property | System.AttributeTargets.Field | System.AttributeTargets.Event | System.AttributeTargets.Interface | System.AttributeTargets.Delegate, Inherited = false)]
    public class PreserveAttribute : System.Attribute { }
}

namespace UnityEngine.Assertions
{
    public static class Assert
    {
        public static void IsTrue(bool condition, string message = null)
        {
            if (!condition) Debug.LogAssertion("Assertion failed. " + (message ?? "Value was False"));
        }
    }
}
