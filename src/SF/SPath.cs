using System.Collections.Generic;
using UnityEngine;

namespace SF
{
    /// <summary>
    /// A patrol path placed in the scene: its points in order, and whether walking it starts over
    /// at the first point after the last. An enemy mark hands it to the enemy it spawns.
    /// </summary>
    public class SPath : MonoBehaviour
    {
        public List<Transform> _points = new List<Transform>();
        public bool _loop;
    }
}
