using UnityEngine;

namespace Undying
{
    /// <summary>
    /// Marks an object that Cody's AI never picks as an attack target.
    /// </summary>
    public class CodyDontAttackTag : MonoBehaviour
    {
    }
}
