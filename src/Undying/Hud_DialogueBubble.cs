/*
 * Stores the awakened bubble as the static Instance through the HUDBase OnAwake hook.
 */
using UnityEngine;

namespace Undying
{
    public class Hud_DialogueBubble : HUDBase
    {
        public static Hud_DialogueBubble Instance;
        protected override void OnAwake()
        {
            Instance = this;
        }

    }
}
