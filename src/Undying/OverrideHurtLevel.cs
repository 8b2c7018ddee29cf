/*
 * Holds an integer hurt level set in the Inspector or through Level; the setter stores any value
 * unchecked.
 */
using Bolt;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Undying
{
    public class OverrideHurtLevel:MonoBehaviour
    {
        [SerializeField] private int level;

        public int Level
        {
            get => level;
            set
            {
                level = value;
            }
        }
    }
}
