/*
 * Runs a forklift whose lift slides along one local axis between two positions and crushes
 * whatever it lands on while descending. The serializable Forklift actor stores lift progress from
 * 0 (down) to 1 (up). Bind restores that progress, and LiftUp and LiftDown animate it step by step
 * through SyncLiftModelPosition. The board's trigger listener reports entering colliders, which
 * take damage only while the lift is moving down.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Events;
using Undying.Actor;
using Undying.GameCharacter.Player;
using Undying.Interaction;
using Undying.Service;

namespace Undying.Entity
{
    [System.Serializable]
    public class Forklift : GameActor
    {
        /// <summary>
        /// Lift progress: 0 places the lift at liftMinY and 1 at liftMaxY.
        /// </summary>
        public float progress;
    }

    public class ForkliftBehaviour : MonoActorBehaviour<Forklift>, IInteractTarget
    {
        public override void Bind(Forklift actor)
        {
            _forklift = actor;
            // A restored progress above 0.99 counts as fully raised.
            liftUped = _forklift.progress > 0.99f;
            SyncLiftModelPosition(_forklift.progress);
        }

        public override Forklift Get_NewActor()
        {
            // A new actor starts raised when initUp is set and lowered otherwise.
            return new Forklift()
                { ActorIdHash = GetActorId(), SerializeIdBytes = GetSerializedId(), progress = initUp ? 1 : 0 };
        }

        public bool Available
        {
            get { return true; }
        }

        public float InteractDistance
        {
            get { return 10; }
        }

        public int Priority
        {
            get { return 0; }
        }

        public string GetDialogTitle()
        {
            return string.Empty;
        }

        public Vector3 GetOperationTipPosition()
        {
            return transform.position;
        }

        public bool TryCast<T>(out T target) where T : class
        {
            target = default;
            return false;
        }

        public enum Axis
        {
            X,
            Y,
            Z
        }

        public enum LiftingState
        {
            NotMove,
            Up,
            Down
        }

        public LiftingState State => liftingState;

        [SerializeField] private float liftTotalTime = 5f;

        [SerializeField] private float liftMinY;
        [SerializeField] private float liftMaxY;
        [SerializeField] private Axis axis = Axis.Z;
        [SerializeField] private Transform liftTrans;
        [SerializeField] private PhysicListener boardPhysicListener;
        [SerializeField] private Transform boardAnchor;

        public Vector3 BoardPosition => boardAnchor.position;

        [SerializeField] private bool initUp;
        [SerializeField] private UnityEvent OnLiftStartDownEvent;
        [SerializeField] private UnityEvent OnLiftDownEvent;
        public bool HasLiftUp => liftUped;

        public float LiftProgress
        {
            // Reads 0 before Bind, but the setter needs a bound actor, so LiftUp and LiftDown must
            // not run before Bind.
            get { return _forklift == null ? 0 : _forklift.progress; }
            set { _forklift.progress = value; }
        }

        private bool liftUped;


        private LiftingState liftingState;
        private Forklift _forklift;

        private void Awake()
        {
            if (boardPhysicListener != null)
            {
                boardPhysicListener.TriggerEnterEvent += OnBoardTriggerEnter;
            }
        }

        /// <summary>
        /// Positions the model from the bound progress, or at liftMinY if Bind has not run yet.
        /// </summary>
        private void Start()
        {
            SyncLiftModelPosition(LiftProgress);
        }

        /// <summary>
        /// Restarts from 0 and adds deltaTime / liftTotalTime per step. With the default 5 s at 60
        /// fps, each step adds about 0.0033, so the climb takes about 300 steps. The last step can
        /// push progress slightly past 1, but Mathf.Lerp clamps, so the model stops at liftMaxY. If
        /// play mode ends mid-loop, the method returns with the state still Up.
        /// </summary>
        public async void LiftUp()
        {
            liftUped = false;
            liftingState = LiftingState.Up;
            LiftProgress = 0;
            while (LiftProgress < 1)
            {
                if (!Application.isPlaying)
                {
                    return;
                }

                var deltaTime = Time.deltaTime;
                LiftProgress += deltaTime * 1 / liftTotalTime;
                SyncLiftModelPosition(LiftProgress);

                await Task.Yield();
            }

            liftingState = LiftingState.NotMove;
            liftUped = true;
        }

        /// <summary>
        /// Runs the same loop in reverse from 1. When it finishes, it raises OnLiftDownEvent and
        /// takes the partner out of command mode, and HasLiftUp stays false afterwards.
        /// </summary>
        public async void LiftDown()
        {
            OnLiftStartDownEvent?.Invoke();
            liftUped = false;
            liftingState = LiftingState.Down;
            LiftProgress = 1;
            while (LiftProgress > 0)
            {
                if (!Application.isPlaying)
                {
                    return;
                }

                var deltaTime = Time.deltaTime;
                LiftProgress -= deltaTime * 1 / liftTotalTime;
                SyncLiftModelPosition(LiftProgress);

                await Task.Yield();
            }

            liftingState = LiftingState.NotMove;
            OnLiftDownEvent.Invoke();
            //完成后再退出锁定
            CharacterService.GetPartnerPlayer().ExitCommandMode();
        }


        /// <summary>
        /// Maps progress onto the chosen local axis; for example, liftMinY 0, liftMaxY 2 and
        /// progress 0.25 give 0.5. The other two components keep their values.
        /// </summary>
        private void SyncLiftModelPosition(float progress)
        {
            if (liftTrans == null)
            {
                return;
            }

            var lp = liftTrans.localPosition;
            var liftY = Mathf.Lerp(liftMinY, liftMaxY, progress);
            switch (axis)
            {
                case Axis.X:
                    lp.x = liftY;
                    break;
                case Axis.Y:
                    lp.y = liftY;
                    break;
                case Axis.Z:
                    lp.z = liftY;
                    break;
            }

            liftTrans.localPosition = lp;
        }


        /// <summary>
        /// Only harms colliders while descending, and only those whose origin is at or below the
        /// board listener's height. A recognised attack target takes 1000 damage with a null
        /// attacker.
        /// </summary>
        private void OnBoardTriggerEnter(Collider collider)
        {
            if (liftingState != LiftingState.Down)
            {
                return;
            }

            if (collider.transform.position.y > boardPhysicListener.transform.position.y)
            {
                return;
            }

            var target = DamageService.GetAttackTarget(collider.gameObject);
            if (target != null)
            {
                var pos = collider.transform.position;
                DamageService.CauseDamage(target, null, 1000, pos);
                FXService.CreateAttackFX(AttackEffectType.Normal, AttackTargetType.Unknow, pos);
            }
        }
    }
}
