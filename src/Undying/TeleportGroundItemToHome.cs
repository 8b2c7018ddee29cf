using UnityEngine;

#if UNITY_EDITOR
using UnityEditor;
#endif

namespace Undying
{
    public class TeleportGroundItemToHome : MonoBehaviour
    {
        
        
    }
}
