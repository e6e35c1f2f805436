// Stand-in for the Unity engine: navigation, written from what the project's code calls. No NavMesh is baked
// here, so every path is straight: CalculatePath gives the corners start and end, complete, whatever lies
// between (walls are not avoided).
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
            path.m_Corners = new[] { sourcePosition, targetPosition };
            path.m_Status = NavMeshPathStatus.PathComplete;
            return true;
        }
    }
}
