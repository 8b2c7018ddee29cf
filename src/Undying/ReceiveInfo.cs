/*
 * A plain holder pairing a sprite with a count.
 */
using UnityEngine;

namespace Undying
{
    internal class ReceiveInfo
    {
        public Sprite sprite;
        public int count;
    }
}
