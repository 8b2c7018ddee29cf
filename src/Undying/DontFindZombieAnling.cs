/*
 * A component with no members; only its presence on a GameObject carries meaning.
 */
using BehaviorDesigner.Runtime;
using UnityEngine;

namespace Undying
{
    public class DontFindZombieAnling : MonoBehaviour
    {
        
    }
}
