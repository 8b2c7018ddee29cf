using UnityEngine;

namespace Undying
{
    public class Plant : MonoBehaviour
    {
    }
}
