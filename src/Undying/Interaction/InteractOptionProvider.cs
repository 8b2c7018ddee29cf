using UnityEngine;

namespace Undying.Interaction
{
    public abstract class InteractOptionProvider : MonoBehaviour
    {
    }
}
