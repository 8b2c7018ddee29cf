/*
 * Exposes a per-object height set in the inspector, 1.8 by default.
 */
using UnityEngine;

namespace Undying
{
    public class CharacterHeight : MonoBehaviour
    {
        public float Height { get => height; }
        [SerializeField] private float height = 1.8f;
    }
}
