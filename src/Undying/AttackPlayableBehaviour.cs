/*
 * Base for attack timeline behaviours: the attack unit they drive, plus a static list that
 * collects instances as assets create them.
 */
using UnityEngine.Playables;

namespace Undying
{
    public abstract class AttackPlayableBehaviour : PlayableBehaviour
    {
        public AttackUnit AttackUnit;

        public static System.Collections.Generic.List<AttackPlayableBehaviour> TempList =
            new System.Collections.Generic.List<AttackPlayableBehaviour>();
    }
}
