/*
 * Exposes the most recently awakened bubble HUD through the static Instance field.
 */
using UnityEngine;

namespace Undying
{
    public class HUD_Bubble : HUDBase
    {
        public static HUD_Bubble Instance;
        private void Awake()
        {
            Instance = this;
        }

    }
}
