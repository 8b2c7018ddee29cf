using UnityEngine;

namespace Undying
{
    public class GatherObjectBehaviour : MonoBehaviour
    {
    }
}
