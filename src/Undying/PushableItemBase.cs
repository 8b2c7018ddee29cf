/*
 * Base for objects the player pushes. Awake stores the original parent, the Rigidbody and its
 * inertia tensor rotation, then calls the OnAwake hook. SetCatch makes the body non-kinematic,
 * moves its centre of mass to PlayerStandPosition and parents the object under the catching
 * transform. OnRelease restores the parent, makes the body kinematic again and re-enables the nav
 * agent. Each Update, HandlePushInput turns the body toward TargetDirection and sets its velocity
 * to moveSpeed times Move. FixedUpdate clears pitch and roll so the object stays upright.
 * DisableInteraction and EnableInteraction toggle both availability and the component itself.
 */
using System.Collections.Generic;
using Undying.Interaction;
using static Undying.Interaction.InteractSystem;
using UnityEngine;
using UnityEngine.AI;

namespace Undying
{
    public class PushableItemBase : MonoBehaviour, IInteractTarget
    {
        [Header("Interaction")]
        protected bool _lockInteraction;

        [SerializeField] private InteractionPointBase interactionPoint;
        private List<LegacyInteractOption> interactOptions;
        private LegacyInteractOption holdInteractOption;

        [Header("Setting Comp")]
        [SerializeField] protected NavMeshAgent agent = null;
        protected AnlingMainCharacterController player = null;

        /// <summary>
        /// The parent at Awake; OnRelease returns the object to it, and PushableItem also parents
        /// soundTarget under it.
        /// </summary>
        protected Transform oldParent = null;

        [Header("移动")]
        public float rotateSpeed = 3f;
        public float moveSpeed = 2f;

        /// <summary>
        /// How far behind the pivot the player stands, along the object's back direction; used by
        /// PlayerStandPosition.
        /// </summary>
        [Header("轴心向前偏移")]
        [SerializeField] protected float minDistance = 0.5f;

        #region 点击模式
        [Header("Switch")]
        bool Catch = false;
        #endregion

        public bool Available => !_lockInteraction;

        public float InteractDistance => 10;

        public int Priority => 0;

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
            target = null;
            return false;
        }

        Rigidbody _rigid;
        Quaternion _inertiaTensorRotation;
        
        public Vector3 TargetDirection
        {
            get => _direct;
            set => _direct = value;
        }

        void Awake()
        {
            oldParent = transform.parent;
            // A Rigidbody on the same object is required; without one, the next line fails.
            _rigid = GetComponent<Rigidbody>();
            // Kept so that Setting_Cart can restore it each time the object is caught.
            _inertiaTensorRotation = _rigid.inertiaTensorRotation;
            OnAwake();
        }

        protected virtual void OnAwake()
        {
        }

        void Update()
        {
            OnUpdate();
        }

        void FixedUpdate()
        {
            // Only the yaw is kept each physics step. Example: local euler (10, 90, -5) becomes
            // (0, 90, 0).
            Vector3 euler = transform.localRotation.eulerAngles;
            euler.x = 0;
            euler.z = 0;

            transform.localEulerAngles = euler;
        }

        #region 优化互动体验-移动时会把人顶开
        // 可以互动
        public bool CanBeCatch()
        {
            // Returns false while the object is held, so it cannot be caught twice.
            if (Catch) { return false; }
            return true;
        }

        public void SetCatch(Transform other)
        {
            Setting_Cart();
            Setting_Position(other);

            Catch = true;
        }
        #endregion

        #region 摇杆模式
        protected virtual void Setting_Cart()
        {
            _rigid.isKinematic = false;
            _rigid.inertiaTensorRotation = _inertiaTensorRotation;
            // PlayerStandPosition is a world point turned into local space, so the body pivots
            // around the spot where the player stands.
            _rigid.centerOfMass = transform.InverseTransformPoint(PlayerStandPosition);
        }

        void Setting_Position(Transform other)
        {
            transform.SetParent(other.transform);
        }

        /// <summary>
        /// The parent is restored before the body turns kinematic, and Catch is cleared last.
        /// </summary>
        public void OnRelease()
        {
            transform.SetParent(oldParent);
            Resume_Cart();
            Catch = false;
        }

        protected void Resume_Cart()
        {
            GetComponent<Rigidbody>().isKinematic = true;
            if (agent != null)
            {
                agent.enabled = true;
            }
        }

        /// <summary>
        /// Example: with position (0,0,0), forward (0,0,1) and minDistance 0.5, the result is
        /// (0,0,-0.5).
        /// </summary>
        public Vector3 PlayerStandPosition => transform.position - transform.forward * minDistance;
        public Vector3 Velocity => _rigid.velocity;
        
        public Vector3 Move { get; set; }

        protected virtual void OnUpdate()
        {
            HandlePushInput();
        }

        public void DisableInteraction()
        {
            _lockInteraction = true;
            // Disabling the component also stops Update and FixedUpdate, so pushing and upright
            // correction both pause.
            enabled = false;
        }

        public void EnableInteraction()
        {
            _lockInteraction = false;
            enabled = true;
        }

        public void NpcTakeControl()
        {
            // Needs interactionPoint to be assigned and to have a BoxCollider.
            interactionPoint.GetComponent<BoxCollider>().enabled = false;
        }

        private Vector3 _direct;

        void HandlePushInput()
        {
            // The euler y value lies in [0, 360); values above 180 are shifted by 360 into a
            // signed turn. Example: 350 becomes -10, which turns the object the negative way.
            var angle = Quaternion.FromToRotation(transform.forward, _direct).eulerAngles.y;
            if (Mathf.Abs(angle) > 180)
            {
                if (angle > 0)
                {
                    angle -= 360;
                }
                else
                {
                    angle += 360;
                }
            }

            // A dead zone of 5 degrees stops turning near the target. Outside it, the body spins
            // at a fixed 3 radians per second about the up axis, in the direction of the angle's
            // sign.
            if (Mathf.Abs(angle) > 5)
            {
                //旋转
                int turnSign = angle > 0 ? 1 : -1;

                Vector3 targetAngVec = new Vector3(0, 1, 0) * turnSign * 3;
                _rigid.angularVelocity = targetAngVec;
            }
            else
            {
                _rigid.angularVelocity = Vector3.zero;
            }
            
            // Velocity is overwritten every frame, so a zero Move stops the object right away.
            _rigid.velocity = moveSpeed * Move;
        }
        #endregion
    }
}
