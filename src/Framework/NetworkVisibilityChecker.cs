using UnityEngine;

namespace Framework
{
    /// <summary>
    /// Marks an entity whose observers are filtered by visibility; child entities without one use
    /// their parent's.
    /// </summary>
    public class NetworkVisibilityChecker : MonoBehaviour
    {
    }
}
