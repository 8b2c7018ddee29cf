/*
 * GOAP attack in which Cody throws a carried item at the "Attack" goal target. IsUsable requires
 * an ICody with a target and a non-empty throwable stack. PrePerform removes one item from that
 * stack into throwingItem and plays the throw animation. Perform keeps turning the agent toward
 * the target and succeeds when the animation stops. SpawnProjectile, called separately during the
 * throw, drops the held item in front of Cody and launches it toward the target as a physics
 * projectile at flySpeed.
 */
namespace Undying
{
    using SF;
    using System.Runtime.CompilerServices;
    using Undying.Service;
    using UnityEngine;
    using UnityEngine.Serialization;
    using DG.Tweening;

    public class ThrowAttackAction : AIBasicAction, IDataBind<ObstacleAvoidanceAgent>, IPerformingAction
    {
        [SerializeField]
        private AnimationPlayer throwAnimationPlayer;
        [SerializeField]
        private float cooldownTime = 10f;
        [SerializeField]
        private AnlingFightSensor anlingFightSensor;
        [SerializeField]
        private FightSensor fightSensor;
        [SerializeField]
        private float flySpeed = 10f;
        /// <summary>
        /// Holds the item removed from the stack from PrePerform until SpawnProjectile turns it
        /// into a projectile. It is set back to Null after the throw.
        /// </summary>
        private Undying.Item.ItemInfo throwingItem = Undying.Item.ItemInfo.Null;
        private Tweener rotateTweener;

        private ObstacleAvoidanceAgent avoidanceAgent;

        public (Vector3 position, Vector3 forward, float offsetRange) ActionAnchor {
            get
            {
                // The anchor stays at the agent's own position. Forward points at the target but
                // is not normalized. With no target, the agent's current facing is used.
                var goalTarget = (base.Agent.GetGoalTarget("Attack") as GameObject);
                if (goalTarget == null)
                {
                    return (base.transform.position, base.transform.forward, 0.5f);
                }
                Vector3 position = base.transform.position;
                return (position, goalTarget.transform.position - position, 0.5f);
            }
        }

        public float MoveSpeed => 3f;

        public bool SetDestinationContinuously => false;

        public override float CooldownTime => this.cooldownTime;

        public void Bind(ObstacleAvoidanceAgent context)
        {
            this.avoidanceAgent = context;
        }

        public override bool IsUsable()
        {
            if (!(CharacterService.GetCody() is Undying.GameCharacter.ICody))
            {
                return false;
            }

            if (base.Agent.GetGoalTarget("Attack") == null)
            {
                return false;
            }

            if (!this.CheckHasThrowableItem())
            {
                return false;
            }

            return base.IsUsable();
        }

        public override bool PrePerform()
        {
            // The base check runs first, so no item is taken when the base action refuses to
            // start.
            if (!base.PrePerform())
            {
                return false;        
            }
            Undying.GameCharacter.Player.IPlayer partner = CharacterService.GetCody();
            var itemRef = (partner as Undying.GameCharacter.ICody).ThrowableItem;
            this.throwingItem = itemRef.GetItemInfo();
            // The stack count drops by one before the animation plays. The thrown item exists only
            // in throwingItem until it is spawned.
            itemRef.ChangeCount(-1);
            throwAnimationPlayer.Play(default, partner);
            return true;
        }

        public override SGoap.EActionStatus Perform()
        {
            // Called every tick, but RotateToTarget returns early while a turn is in progress.
            // After a turn completes, the next tick starts a new, usually tiny, turn if the target
            // has moved.
            this.RotateToTarget();
            if (!this.throwAnimationPlayer.Playing)
            {
                return SGoap.EActionStatus.Success;
            }
            return SGoap.EActionStatus.Running;
        }

        private bool CheckHasThrowableItem()
        {
            var itemRef = (CharacterService.GetCody() as Undying.GameCharacter.ICody).ThrowableItem;
            // An empty reference or a zero count both mean there is nothing to throw.
            if (itemRef == Undying.Inventory.ItemReference.Null || itemRef.Count == 0)
            {
                return false;
            }
            return true;
        }

        public void SpawnProjectile()
        {
            var partner = CharacterService.GetCody();
            // The spawn point is one unit ahead of Cody and one unit up.
            var spawnPos = partner.Position + partner.GetTransform().forward + Vector3.up;
            var item = ItemService.DropItem(this.throwingItem, spawnPos, false);
            this.throwingItem = Item.ItemInfo.Null;
            // The aim point is one unit above the target's pivot. The direction is normalized and
            // then scaled, so with flySpeed 10 the launch velocity has magnitude 10 whatever the
            // distance.
            var direction = (this.Agent.GetCurrentGoalTarget() as GameObject).transform.position+Vector3.up-spawnPos;    
            direction = direction.normalized * this.flySpeed;
            Undying.Projectile.ProjectileService.CreateItemPhysicProjectile(item.Entity, direction);
        }

        void RotateToTarget()
        {
            if (this.rotateTweener != null) return;
            var toTarget =(this.Agent.GetCurrentGoalTarget() as GameObject).transform.position -this.Agent.transform.position;               
            // Vertical components are zeroed so the turn is a pure yaw and the angle is measured
            // on the ground plane.
            toTarget.y = 0f;
            var targetRotation = Quaternion.LookRotation(toTarget, Vector3.up);
            var forward = this.Agent.transform.forward;
            forward.y = 0f;
            var angularOffset = Vector3.Angle(forward, toTarget);
            // The turn runs at 360 degrees per second. For example, a 90° offset takes 90/360 =
            // 0.25 s.
            var rotationDuration = 1f / 360f * angularOffset;
            this.rotateTweener = this.Agent.transform.DORotateQuaternion(targetRotation, rotationDuration);
            // Clearing the tweener on completion lets the next Perform tick start a fresh turn.
            this.rotateTweener.onComplete += this.ClearRotateTweener;
        }

        private void ClearRotateTweener()
        {
            this.rotateTweener = null;
        }
    }
}
