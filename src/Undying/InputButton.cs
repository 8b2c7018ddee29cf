/*
 * Serializable pair of a button name and the sprite shown for it.
 */
using UnityEngine;

namespace Undying
{
    [System.Serializable]
    public class InputButton
    {
        public string buttonName;

        public Sprite sprite;
    }
}
