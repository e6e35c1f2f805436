// Stand-in for the Unity engine: navigation with no baked NavMesh, so no path is ever found.
namespace UnityEngine.AI
{
    public enum NavMeshPathStatus { PathComplete = 0, PathPartial = 1, PathInvalid = 2 }

    public sealed class NavMeshPath
    {
        internal Vector3[] m_Corners = new Vector3[0];
        internal NavMeshPathStatus m_Status = NavMeshPathStatus.PathInvalid;

        public Vector3[] corners { get { return (Vector3[])m_Corners.Clone(); } }
        public NavMeshPathStatus status { get { return m_Status; } }
    }

    public static class NavMesh
    {
        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
        {
            path.m_Corners = new Vector3[0];
            path.m_Status = NavMeshPathStatus.PathInvalid;
            return false;
        }
    }
}
