// Stand-in for the Unity engine's GL and Gizmos (UnityEngine): low-level line drawing and editor
// gizmos. Nothing is drawn.
namespace UnityEngine
{
    public sealed class GL
    {
        public const int LINES = 1;

        public static void PushMatrix()
        {
        }

        public static void PopMatrix()
        {
        }

        public static void MultMatrix(Matrix4x4 mat)
        {
        }

        public static void Begin(int mode)
        {
        }

        public static void End()
        {
        }

        public static void Color(Color c)
        {
        }

        public static void Vertex(Vector3 v)
        {
        }

        public static void Vertex3(float x, float y, float z)
        {
        }
    }

    public sealed class Gizmos
    {
        public static void DrawWireCube(Vector3 center, Vector3 size)
        {
        }
    }
}
