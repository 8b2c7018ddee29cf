/*
 * Component exposing a level type that is chosen in the inspector and read-only in code.
 */
using UnityEngine;

namespace Undying
{
    public class LevelInfo : MonoBehaviour
    {
        [SerializeField] LevelType levelType;

        public LevelType LevelType => levelType;
    }
}
