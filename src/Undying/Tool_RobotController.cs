/*
 * Drives a placeable toy robot through a timed cycle. Enabling the object locks interaction, plays
 * an activation clip and starts timer_init. When initDelay runs out, Update activates the robot.
 * While it runs, every repathTime seconds it alternates between an idle clip and a random clip
 * from anims. When activeTime runs out, it switches off and becomes interactable again. The Robot
 * actor stores the item the placed robot stands for, and PutAway raises BeforeDestroy before
 * destroying the object.
 */
using DG.Tweening;
using SF;
using System;
using System.Threading;
using Undying.Actor;
using Undying.GameCharacter.Player;
using Undying.Interaction;
using Undying.Item;
using Undying.Service;
using UnityEngine;

namespace Undying
{
    /// <summary>
    /// Saved actor data for a placed robot. robotItem is what PlacementItem returns.
    /// </summary>
    public class Robot : GameActor
    {
        public ItemInfo robotItem;
    }

    public class Tool_RobotController : MonoActorBehaviour<Robot>, IInteractTarget, IPlacementInstance
    {
        /// <summary>
        /// False from placement until the active period ends, and Available reports it.
        /// </summary>
        bool _canInteract = true;

        [Header("Basic")]
        [SerializeField] float initDelay = 5;
        [SerializeField] float activeTime = 40;
        STimer timer_init = new STimer();
        STimer timer_active = new STimer();

        [Header("Movement")]
        [SerializeField] float radius = 3;
        bool isRunning = false;
        UnityEngine.AI.NavMeshAgent agent;
        [SerializeField] float repathTime = 1.5f;
        STimer timer_repath = new STimer();

        Vector3 startPos;

        [Header("AnimClip")]
        [SerializeField] string[] anims;
        int currentState = 0;//0是走，1是站
        [SerializeField] Animator animator;

        [Header("Interact")]
        [SerializeField] AnimationPlayer animationPlayer;
        [SerializeField] string titleTerm;

        SF.SFX sfx;

        [Header("数据")]
        bool isPlaced = false;


        Robot _robot;

        public override void Bind(Robot actor)
        {
            _robot = actor;
        }

        public override Robot Get_NewActor()
        {
            return new Robot()
            {
                ActorIdHash = GetActorId(),
                SerializeIdBytes = GetSerializedId(),
                robotItem = ItemService.CreateItemInfo("Item_Tools_Toy_Robot_T01", 1, 100, 0)
            };
        }

        public bool Available => _canInteract;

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

        public event Action BeforeDestroy;

        public void SetItem(ItemInfo item, Vector3 pos)
        {
            // SetItem can run before Bind has supplied an actor, so one is created on the spot to
            // hold the item. The pos argument is not used.
            if (_robot == null)
                _robot = Get_NewActor();

            _robot.robotItem = item;
        }

        public ItemInfo PlacementItem => _robot.robotItem;


        public void PutAway()
        {
            // Listeners are told before Destroy, while the object still exists.
            BeforeDestroy?.Invoke();
            Destroy(gameObject);
        }

        public void Placed()
        {
        }

        private void OnEnable()
        {
            // Every enable restarts the placement sequence, including locking interaction again.
            OnPlaced(transform.position);
        }

        protected void OnPlaced(Vector3 pos)
        {
            _canInteract = false;
            InitPlace(pos);
            // The activation clip plays on animator layer 1, leaving layer 0 free for the movement
            // clips.
            animator.Play("AnimClip_ToyRobot_Active", 1);
            isPlaced = true;
            timer_init.Restart(initDelay);
        }

        private void InitPlace(Vector3 pos)
        {
            // Adds the handler on every call, so each placement subscribes it once more.
            animationPlayer.AnimationEnd += OnAnimInteractEnd;
            isRunning = false;
        }

        private void ActiveRobot()
        {
            timer_active.Restart(activeTime);
            timer_repath.Restart(repathTime);
            // startPos records where the robot stands when it switches on.
            startPos = transform.position;
            // State 1 means the first repath tick plays a random clip from anims rather than the
            // idle clip.
            currentState = 1;
            animator.Play("AnimClip_ToyRobot_On", 1);
            isRunning = true;
        }

        private void DiactiveRobot()
        {
            _canInteract = true;
            animator.Play("AnimClip_ToyRobot_Idle_00");
            animator.Play("AnimClip_ToyRobot_Off", 1);
            isRunning = false;
        }

        private void Update()
        {
            // Nothing runs until OnPlaced has set isPlaced.
            if (!isPlaced) return;
            // Activation is checked before the isRunning guard, so the robot starts in the same
            // frame the init delay ends. The timer is then stopped.
            if (timer_init.overTime)
            {
                ActiveRobot();
                timer_init.Stop();
            }

            if (!isRunning) return;
            // The end of the active period is checked before the repath tick, so when both are due
            // in one frame the robot switches off and no clip change happens.
            if (timer_active.overTime)
            {
                DiactiveRobot();
                return;
            }

            if (timer_repath.overTime)
            {
                if (currentState == 0)
                {
                    animator.Play("AnimClip_ToyRobot_Idle_00");
                    currentState = 1;
                }
                else
                {
                    // Random.Range with int arguments excludes the maximum. With 3 clips the index
                    // is 0, 1 or 2.
                    animator.Play(anims[UnityEngine.Random.Range(0, anims.Length)], 0);
                    currentState = 0;
                }

                // Restarting the timer sets the next swap repathTime seconds from now, so the
                // clips alternate at a steady pace.
                timer_repath.Restart(repathTime);
                return;
            }

        }

        Vector3 GetRandomPoint()
        {
            float randX = UnityEngine.Random.Range(-radius, radius);
            float randZ = UnityEngine.Random.Range(-radius, radius);
            return startPos + new Vector3(randX, 0, randZ);
        }

        void OnAnimInteractEnd()
        {

        }

        void OnPickInteractButton(IMainPlayer player)
        {
            CancellationTokenSource cts = new CancellationTokenSource();
            animationPlayer.Play(cts.Token, (IPlayer)player);
        }

        public string GetInteractOptionTitle()
        {
            // titleTerm is a translation key, looked up each time it is asked for.
            return Language.GetTheTranslation(titleTerm);
        }
    }

}
