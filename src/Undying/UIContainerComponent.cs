using UnityEngine;

namespace Undying
{
    public class UIContainerComponent<T> : MonoBehaviour where T : UIContainerComponent<T>
    {
    }
}
