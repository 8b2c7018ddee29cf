using UnityEngine;

namespace Undying.Plants
{
    public class CraftRole : MonoBehaviour
    {
    }
}
