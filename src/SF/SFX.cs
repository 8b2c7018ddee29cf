using UnityEngine;

namespace SF
{
    /// <summary>
    /// A sound effect source of the framework, placed on an object.
    /// </summary>
    public class SFX : MonoBehaviour
    {
    }
}
