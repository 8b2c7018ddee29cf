/*
 * Two inspector-set transform lists: the UI to show on mobile and the UI to hide there.
 */
using UnityEngine;

namespace Undying
{
    public class MobileUISelector : MonoBehaviour
    {
        [Header("手机上要显示的UI")]
        [SerializeField]
        Transform[] mobileUIs;

        [Header("手机上要隐藏的UI")]
        [SerializeField]
        Transform[] nonMobileUIs;

        private void Awake()
        {
        }
    }
}
