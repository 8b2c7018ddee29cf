/*
 * Runs a placed catching trap. A contact on the target layers from an attackable, non-friendly,
 * non-downed target that reports CanTrap is trapped by CatchTarget. If the target is not an
 * animal, it is pulled to the trap centre and held, the trap closes, one point of endurance is
 * spent, and a game-time countdown starts and shows on an optional icon. FixedUpdate drops the
 * hold when the target no longer exists, dies or is downed, and UpdateCountDown releases it once
 * _Progress reaches 1. In both cases closed stays true until Reset. The Trap actor carries the
 * item and the closed flag, and picking the trap up moves its item into the player's inventory.
 */
using System;
using DG.Tweening;
using SF;
using Undying.Actor;
using Undying.Animal;
using Undying.GameCharacter.Player;
using Undying.Interaction;
using Undying.Item;
using Undying.Service;
using UnityEngine;

namespace Undying
{
    [System.Serializable]
    public class Trap : GameActor
    {
        /// <summary>
        /// Item the trap stands for. A count of 0 means the trap was removed, which Bind checks.
        /// </summary>
        public ItemInfo trapItem;
        /// <summary>
        /// While true, OnTriggerEnter ignores every contact. It is set in CatchTarget and cleared
        /// by Reset and OnPlaced.
        /// </summary>
        public bool closed = false;
    }
    public class TrapBehaviour : MonoActorBehaviour<Trap>, IPlacementInstance, IInteractTarget, IPickable, IProgressReader
    {
        #region 引用
        [Header("引用")]
        [SerializeField] private UnityEngine.Animator animator;
        #endregion

        #region 配置
        [Header("手动配置")]
        [SerializeField] private string ItemId = "Item_Weapon_Trap_BearTrap_T01";
        [SerializeField] private float Endurence = 10f;
        [Header("配置")]
        [SerializeField] private LayerMask targetLayerMask;
        [SerializeField] private bool autoCatch = false;
        #endregion

        #region 数据
        [Header("数据")]
        [SerializeField] private GameObject bait;
        private GameObject _trappedObj = null;
        private ITrapTarget _trappedEnemy = null;
        private Trap _trap;
        #endregion

        public override void Bind(Trap actor)
        {
            this._trap = actor;

            // PutAway zeroes the count before destroying the trap, so a record bound after removal
            // hides its object instead of showing it again.
            if (_trap.trapItem.count == 0)
            {
                this.gameObject.SetActive(false);
            }
        }

        public override Trap Get_NewActor()
        {
            return new Trap
            {
                ActorIdHash = GetActorId(),
                SerializeIdBytes = GetSerializedId(),
                trapItem = ItemService.CreateItemInfo(ItemId, 1, this.Endurence, 0u),
                closed = false
            };
        }
        public event Action BeforeDestroy;

        public void SetItem(ItemInfo item, Vector3 pos)
        {
            this._trap.trapItem = item;
        }

        public void Placed()
        {
        }

        #region IInteractTarget接口
        /// <summary>
        /// Interaction is offered only while no target is held.
        /// </summary>
        public bool Available => this._trappedEnemy == null;

        public float InteractDistance => 10;

        public int Priority => 0;

        public string GetDialogTitle()
        {
            return string.Empty;
        }

        public Vector3 GetOperationTipPosition()
        {
            return base.transform.position;
        }

        public bool TryCast<T>(out T target) where T : class
        {
            target = null;
            return false;
        }

        #endregion


        public bool Picked => false;

        public bool Picking { get; set; }

        public PickAnimationType AnimationType => PickAnimationType.Pickup;

        public Transform Anchor => transform;

        public bool CanBePick => true;

        public bool ForceGoToAnchor => false;

        public GameObject Entity => gameObject;

        /// <summary>
        /// Only players can pick it up. If the bag takes nothing, a bag-full bubble is shown; if it
        /// takes everything, the trap is removed; a partial take leaves the trap in place with what
        /// did not fit. Players always get true back.
        /// </summary>
        public bool OnPick(IWorker picker)
        {
            if (picker is IPlayer player)
            {
                InventoryService.ReceiveInventoryItemAsMuchAsPossible(this._trap.trapItem, out var notReceiveItem);

                // The leftover equals the whole trap item when the inventory took none of it. It
                // equals ItemInfo.Null when the inventory took all of it.
                if (notReceiveItem.Equals(this._trap.trapItem))
                {
                    DialogueService.ShowBagFullBubble(player.GetMemberType());
                }
                else if (notReceiveItem.Equals(ItemInfo.Null))
                {
                    PutAway();
                }
                else
                {
                    this._trap.trapItem = notReceiveItem;
                }
                return true;
            }
            return false;
        }

        public bool AffectedBySymptom => true;

        public ItemInfo Item => _trap.trapItem;

        public string InteractId => "InteractData_Common_Pick";

        public bool CanBePickedByNpc => false;

        void Start()
        {
            SoundService.PlaySFX3DOneShot("event:/SFX/Weapons/Trap_Setup", transform.position);
        }

        public void PutAway()
        {
            // The count is zeroed first so the saved record reads as removed. BeforeDestroy then
            // fires while the object still exists.
            _trap.trapItem.count = 0;
            BeforeDestroy?.Invoke();
            Destroy(gameObject);
        }

        #region setup功能
        public ItemInfo PlacementItem => _trap.trapItem;

        public bool Closed => this._trap.closed;

        public void PlaceBait()
        {
            this.bait.SetActive(true);
        }

        public void Reset()
        {
            // Reopens the trap and clears the countdown first. countDown is already false when
            // ReleaseTrappedObj runs, and that call frees any held target and hides the icon.
            this._trap.closed = false;
            this._trappedObj = null;
            this.trapTime_start = this.trapTime_end = 0;
            this.countDown = false;
            ReleaseTrappedObj();
        }

        private void ReleaseTrappedObj()
        {
            // Lets the held target go before the references are dropped. This does not reopen the
            // trap.
            if (_trappedEnemy != null)
            {
                _trappedEnemy.Release();
            }
            if (this.countDown)
            {
                this.countDown = false;
            }
            _trappedEnemy = null;
            _trappedObj = null;
            if (this.trappedIcon != null)
            {
                this.trappedIcon.SetActive(false);
            }
        }

        protected void OnPlaced(Vector3 pos)
        {
            // Reopens the trap and moves it to pos. It does not touch a held target or the
            // countdown.
            this._trap.closed = false;
            this.transform.position = pos;
        }
        #endregion

        #region Update
        /// <summary>
        /// Drops the target when it no longer exists, is dead, or is a downed NPC. When that leaves
        /// a closed trap with no target, it releases; the trap stays sprung until it is rearmed.
        /// </summary>
        void FixedUpdate()
        {
            if (_trap == null)
            {
                return;
            }

            if (_trappedEnemy != null)
            {
                // A target that no longer exists, or is an ILife reporting Dead, is dropped
                // without calling Release.
                if (!((IExistable)_trappedEnemy).IsExist() || (_trappedEnemy as ILife) is { Dead: true })
                    _trappedEnemy = null;
            }


            if (_trappedEnemy != null)
            {
                // A held NPC that is downed is dropped the same way.
                if ((_trappedEnemy as NPCController) is { } npcLife && npcLife.IsDown())
                {
                    _trappedEnemy = null;
                }
            }

            if (_trappedEnemy == null && this._trap.closed)
            {
                ReleaseTrappedObj();
            }

            // The countdown advances in game time through _Progress, so it follows the game clock
            // rather than frame time.
            if (this.countDown)
            {
                UpdateCountDown();
            }
            // The animator's Closed flag is copied from the saved state on every physics step, so
            // a loaded closed trap shows closed at once.
            animator.SetBool("Closed", _trap.closed);
        }

        #endregion

        #region 10.15脚本源码

        private void OnTriggerEnter(Collider other)
        {
            if (_trap == null) return;
            if (_trap.closed) return;
            // Layer mask test. A collider on layer 8 gives 1 << 8 = 256, and that bit must be set
            // in targetLayerMask. The shift binds tighter than the &.
            if ((this.targetLayerMask.value & 1 << other.gameObject.layer) == 0) return;
            other.TryGetComponent(out IAttackTarget attackTarget);
            if (attackTarget == null) return;
            if (attackTarget is NPCController npc)
            {
                // Friendly NPCs and downed NPCs pass over the trap untouched.
                if (NPCService.CheckIsFriendNpc(npc) || npc.IsDown()) return;
            }
            CatchTarget(other.gameObject);
            // The event fires for every contact that reaches this point, even when CatchTarget
            // finds no ITrapTarget or CanTrap is false.
            EventService.TriggerTrapTriggeredEvent();
        }

        private void StartCountDown()
        {
            trapTime_start = (float)TimeService.GetGameTotalSeconds();
            // trapTime_gameMin is in game minutes and the clock is in game seconds. 10 minutes
            // gives an end 600 seconds after the start.
            trapTime_end = trapTime_start + this.trapTime_gameMin * 60;
            countDown = true;
            if (trappedIcon != null)
            {
                trappedIcon.SetActive(true);
            }
        }

        private void UpdateCountDown()
        {
            if (this.countDown)
            {
                // Once the full time has passed, the target is released, but the trap stays
                // closed.
                if (this._Progress >= 1f)
                {
                    ReleaseTrappedObj();
                }
                else
                {
                    // Only reached while progress is below 1; trappedIcon is optional.
                    if (trappedIcon != null)
                        trappedIcon.GetComponent<InteractTargetIcon>().Icon3d.Progress = _Progress;
                }
            }
        }

        private void CatchTarget(GameObject target)
        {
            Vector3 pos = this.transform.position;
            // The target must carry an ITrapTarget that reports CanTrap. Otherwise nothing is
            // trapped and the closing step below is skipped.
            if (target != null && target.TryGetComponent(out ITrapTarget trappedObj) && trappedObj != null &&
                trappedObj.CanTrap)
            {
                trappedObj.Trap(this);
                // An animal gets Trap(this) and the achievement trigger, but is not held and gets
                // no countdown. Only the other branch sets _trappedObj, which the closing step
                // depends on.
                if (trappedObj is IAnimal)
                {
                    AchievementService.TriggerAchievement("Ach_Fight_AnimalsKilled50");
                }
                else
                {
                    // The parent transform is tweened to the trap centre over 0.1 seconds, so the
                    // whole character moves, not just the component's object.
                    MoveTargetToTrapCenter((trappedObj as MonoBehaviour).transform.parent);
                    this._trappedEnemy = trappedObj;
                    StartCountDown();
                    _trappedObj = (trappedObj as MonoBehaviour).transform.gameObject;
                }
            }

            if (_trappedObj != null)
            {
                this._trap.closed = true;
                // One catch costs one endurance, and it never goes below zero. 10 becomes 9, and 0
                // stays 0.
                this._trap.trapItem.endurance = Mathf.Max(0, this._trap.trapItem.endurance - 1);
                SoundsManager.PlayTrapSound(pos);
                SoundService.PlaySFX3DOneShot("event:/SFXV2/Item/BeerTrap", transform.position);
                if (_trappedObj != null)
                    Debug.Log("[Trap" + _trappedObj.name + "]进入捕兽夹");
            }
        }

        private void MoveTargetToTrapCenter(Transform target)
        {
            target.DOMove(this.transform.position, 0.1f);
        }


        #endregion

        #region trap拆分

        public float _Progress
        {
            get
            {
                if (!this.countDown)
                {
                    return 0;
                }

                // Fraction of the hold time that has passed, clamped to 0..1. With a 600-second
                // hold, 300 seconds in gives 0.5.
                return Mathf.Clamp01(((float)TimeService.GetGameTotalSeconds() - trapTime_start) /
                                     (trapTime_end - trapTime_start));
            }
            // Writes are ignored. The value is always computed from the game clock.
            set { }
        }

        /// <summary>
        /// Hold time in game minutes.
        /// </summary>
        [SerializeField] private float trapTime_gameMin = 10f;
        [SerializeField] private GameObject trappedIcon;
        private bool countDown = false;
        private float trapTime_start = 0f;
        private float trapTime_end = 0f;

        #endregion
    }
}
