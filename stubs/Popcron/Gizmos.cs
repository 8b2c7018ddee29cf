// Stand-in for the Popcron runtime gizmos add-on (namespace Popcron): there is no screen, so the shapes draw nothing.
using UnityEngine;

namespace Popcron
{
    public static class Gizmos
    {
        public static void Line(Vector3 a, Vector3 b, Color? color = null)
        {
        }

        public static void Cube(Vector3 position, Quaternion rotation, Vector3 size, Color? color = null)
        {
        }
    }
}
