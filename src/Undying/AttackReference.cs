using System;
using UnityEngine;

namespace Undying
{
    /// <summary>
    /// One attack (move) of a character, found by its object's name under the attack module. Its
    /// asset scales the damage, the push power and the hit pause of the hit.
    /// </summary>
    public class AttackReference : MonoBehaviour
    {
        [Serializable]
        public class ValueModifier
        {
            public float scale = 1f;

            public float offset;

            public float WrapValue(float value)
            {
                return value * scale + offset;
            }
        }

        public AttackAsset attackAsset = new AttackAsset();
    }
}
