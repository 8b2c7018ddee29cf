/*
 * Turns on the item shine effect for its own GameObject in Start, unless enableGlowOnStart is
 * cleared in the inspector.
 */
using UnityEngine;

namespace Undying
{
    public class GlowController : MonoBehaviour
    {
        [SerializeField] private bool enableGlowOnStart = true;
        private void Start()
        {
            if (enableGlowOnStart)
            {
                Service.ItemService.SetShiny(true, gameObject);
            }
        }
    }
}
