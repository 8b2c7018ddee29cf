/*
 * Models a spot that the partner character searches, whose saved state is the single found flag.
 * The behaviour exposes that flag through interaction, lock, point-of-interest and work-target
 * interfaces. A spot is offered only when a main player exists with a member type other than None
 * and the spot is not yet found. Finishing the partner interaction and calling Unlock both go
 * through SetSearched, which sets found and fires onFound. The partner path also raises an
 * affection event, spawns a flare effect and reports the spot type. Until Bind supplies the data,
 * Found reports true, so an unbound spot counts as done.
 */
using System;
using System.Threading;
using Undying.GameCharacter.Player;
using Undying.Interaction;
using Undying.Save;
using Undying.Service;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Events;
namespace Undying.Actor
{
    [Serializable]
    public class SearchPoint : GameActor
    {
        public bool found; // 找到了? 文字上是 探索完成, 通过接触消失
    }
    public class SearchPointBehaviour : MonoActorBehaviour<SearchPoint>, IPointOfInterest, ILock, IWorkTarget, IInteractTarget
    {
        [SerializeField] private GameObject anchor; // 渲染的position和anchor一致
        [SerializeField] private bool isZombieDrop;
        [SerializeField] private SearchPointType searchPointType;
        [SerializeField] private SearchAnimationType searchAnimationType;
        private bool interacting;
        private IPlayer interactor;
        protected SearchPoint searchPoint;
        public UnityEvent onBind;
        public UnityEvent onFound;

        /// <summary>
        /// Unlocked is simply Found, so this is true only for an unfound spot once a main player
        /// with a member type exists.
        /// </summary>
        public virtual bool Available
        {
            get
            {
                var codyData = CharacterService.GetMainPlayer();
                if (codyData is null || codyData.GetMemberType() == MemberType.None) // 未解锁
                    return false;
                return !Unlocked;
            }
        }

        public float InteractDistance => 10f;

        public int Priority => 0;

        public string GetDialogTitle() { return string.Empty; }

        public Vector3 GetOperationTipPosition() { return transform.position; }

        public bool TryCast<T>(out T target) where T : class
        {
            target = null;
            return false;
        }

        public override void Bind(SearchPoint actor)
        {
            searchPoint = actor;
            onBind?.Invoke();
        }

        public override SearchPoint Get_NewActor()
        {
            return new SearchPoint
            {
                ActorIdHash = GetActorId(),
                SerializeIdBytes = GetSerializedId(),
                found = false
            };
        }

        /// <summary>
        /// Both anchors fall back to this transform when no anchor is assigned. Unity's overloaded
        /// bool test also treats a destroyed anchor as missing.
        /// </summary>
        public Transform AnlingAnchor => anchor ? anchor.transform : transform;
        public Transform CodyAnchor => anchor ? anchor.transform : transform;

        public bool UseCommonAnimation => true;

        public PointOfInterestType PointOfInterestType => PointOfInterestType.SearchPoint;

        public void PartnerInteractStart(CancellationToken token)
        {
            // Only the flag is set and the token is ignored. CheckInteractFinish reports the work
            // as finished once this flag is cleared again.
            interacting = true;
        }

        public void PartnerInteractFinish()
        {
            interacting = false;
            // SetSearched runs first, so onFound listeners see found already true before the
            // affection event, the effect and the search point event fire.
            SetSearched();
            CodyAffectionEventService.CallCodyAffectionEvent(CodyAffectionEventName.InteractionWithCarriedObject, false);
            FXService.CreateAnyFX("VFX_Gameplay_ItemFlare_PlayOnce", transform.position, null);
            EventService.TriggerFoundSearchPointEvent(searchPointType);
        }

        public void PartnerInteractInterrupt()
        {
            // InterruptInteract has an empty body. After an interrupt, interacting stays true and
            // CheckInteractFinish keeps returning false until PartnerInteractFinish runs.
            InterruptInteract();
        }

        public bool CheckInteractFinish()
        {
            return !interacting;
        }

        /// <summary>
        /// Returns -1 for a found spot or one with no data yet, since Found covers both, and 1
        /// otherwise. CheckSearched is therefore only reached with data bound.
        /// </summary>
        public int GetPriority()
        {
            if (Found)
                return -1;
            if (CheckSearched())
                return -1;
            return 1;
        }

        public bool IsTwoPersonLock => false;
        public bool WillCostItemCount => false;
        public bool WillCostItemEndurance => false;
        public int UnlockCostItemCount => 0;
        public float UnlockCostItemEndurance => 0;
        public string UnlockNeedItemIdOrGroupId => string.Empty;
        public bool NeedItemIsGroup => false;
        public bool Unlocked => Found;

        public float UnLockTimeInMin => throw new NotImplementedException();

        public UnlockAnimationType AnimationType => UnlockAnimationType.NormalPlayAnimation;

        public bool Unlocking => false;
        public string InteractId => string.Empty;
        public bool CodyCanUnlock { get; }
        public GameObject LockedContent
        {
            get
            {
                // Prefers the LockedGameObject variable of an attached BehaviorTreeAuthoring, then
                // the first child. Returns null for a childless object without that component.
                if (TryGetComponent<BehaviorTreeAuthoring>(out var authoring))
                    return authoring.GetGameObjectVariable("LockedGameObject");
                if (transform.childCount > 0)
                    return transform.GetChild(0).gameObject;
                return null;
            }
        }

        public void Unlock()
        {
            SetSearched();
        }

        public bool GetJustUnlock() { return false; }

        public void PlayerJoin(IWorker player, bool help) { throw new NotImplementedException(); }

        public void PlayerExit(IWorker player) { throw new NotImplementedException(); }

        public GameObject GameObject => gameObject;
        public bool IsFix => false;

        public bool Found
        {
            get
            {
                if (searchPoint is null)
                    return true;
                return searchPoint.found;
            }
        }

        public SearchAnimationType SearchAnimationType => searchAnimationType;

        public SearchPointType SearchPointType => searchPointType;

        public GameObject GetAnchor()
        {
            return anchor ? anchor : gameObject;
        }

        /// <summary>
        /// Reads the data directly, unlike Found, so Bind must have run first.
        /// </summary>
        private bool CheckSearched()
        {
            return searchPoint.found;
        }

        private void SetSearched()
        {
            // Reached from both the partner path and Unlock. A repeated call fires onFound again.
            searchPoint.found = true;
            onFound?.Invoke();
        }

        private void InterruptInteract()
        {
        }

        public Transform GetTransform() { return transform; }
    }
}
