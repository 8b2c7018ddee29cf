// Stand-in for UnityEngine.Gizmos and the immediate-mode GUI: there is no screen, so the calls draw nothing.
namespace UnityEngine
{
    public static partial class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }

        public static void DrawSphere(Vector3 center, float radius)
        {
        }

        public static void DrawWireSphere(Vector3 center, float radius)
        {
        }

        public static void DrawWireCube(Vector3 center, Vector3 size)
        {
        }
    }

    public static partial class GUI
    {
        public static void Label(Rect position, string text)
        {
        }

        public static void Box(Rect position, string text)
        {
        }
    }

    public static partial class GUILayout
    {
        public static void Label(string text)
        {
        }

        public static void BeginArea(Rect screenRect)
        {
        }

        public static void EndArea()
        {
        }

        public static void BeginHorizontal()
        {
        }

        public static void EndHorizontal()
        {
        }

        public static void BeginVertical()
        {
        }

        public static void EndVertical()
        {
        }
    }

    public static partial class GUIUtility
    {
        // The clipboard: kept in memory.
        public static string systemCopyBuffer { get; set; } = "";
    }
}
