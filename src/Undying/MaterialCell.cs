using UnityEngine;

namespace Undying
{
    public class MaterialCell : MonoBehaviour
    {
    }
}
