/*
 * Behavior-tree action that succeeds when the partner player, taken as ICody, reports that it is
 * in a hide point. It fails when there is no partner or when the check returns false.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Undying.GameCharacter;
using Undying.Service;

namespace Undying
{
    [TaskCategory("Undying/HidePoint")]
    public class CheckCodyInHidePoint : Action
    {
        public override TaskStatus OnUpdate()
        {
            if (!GetCodyInHidePoint())
            {
                return TaskStatus.Failure;
            }

            return TaskStatus.Success;
        }
        
        private static bool GetCodyInHidePoint()
        {
            var partner = CharacterService.GetPartnerPlayer();
            // With no partner the task fails early, so the ICody cast below never sees null.
            if (partner == null)
            {
                return false;
            }

            return ((ICody)partner).CheckInHidePoint();
        }
    }
}
