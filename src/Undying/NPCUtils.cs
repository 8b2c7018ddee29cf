/*
 * Helper checks for NPC AI: CheckAnyTarget asks SF.AIHelper for enemies within range of the NPC,
 * leaving out the NPC's own parent object, and returns the first result or null; CheckEscape and
 * CheckAttack return false for any input.
 */
using UnityEngine;

namespace Undying
{
    public static class NPCUtils
    {
        public static Transform CheckAnyTarget(NPCController user,float range=6f)
        {
            bool find = SF.AIHelper.FindEnemyCondition(user.gameObject, range, (c) =>
            {
                if (c.transform == user.transform.parent)
                {
                    return false;
                }
                return true;
            });
            if (find)
            {
                return SF.AIHelper.GetResults()[0];
            }
            return null;
        }

        public static bool CheckEscape(NPCController user, Transform target)
        {
            return false;
        }

        public static bool CheckAttack(NPCController user, Transform target)
        {
            return false;
        }
    }
}
