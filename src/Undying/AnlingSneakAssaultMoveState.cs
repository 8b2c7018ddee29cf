/*
 * Reuses the main-character move state with the sneak dash clip and a rotate threshold of 1.
 */
namespace Undying
{
    public class AnlingSneakAssaultMoveState : AnlingMainCharacterMoveState
    {
        protected override string MoveAnimationName => "mom_normal_sneak_dash";
        protected override float RotateThreshold => 1f;
    }
}
