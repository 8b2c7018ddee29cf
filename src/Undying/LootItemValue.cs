// LootItemValue.cs

using UnityEngine;

namespace Undying
{
    /// <summary>
    /// Unity component that only holds a settable integer Value.
    /// </summary>
    public class LootItemValue : MonoBehaviour
    {
        public int Value { get; set; }
    }
}
