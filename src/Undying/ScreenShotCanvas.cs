/*
 * Holds two Transform references, root and keyRoot, for other code to read.
 */
using UnityEngine;

namespace Undying
{
    public class ScreenShotCanvas : MonoBehaviour
    {
        public Transform root;
        public Transform keyRoot;
    }
}
