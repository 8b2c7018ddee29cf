/*
 * Defines the Collectible save record, which holds a picked flag, and a pickable Halloween card.
 * Only a player picker succeeds. OnPick marks the record picked, raises the shared
 * HalloweenService count, writes that count to the achievement record, starts a bubble talk from
 * the yarn term, shows informs and fires onPick. Bind stores the record and fires onBind so scene
 * listeners can react to the loaded state.
 */
using Undying.Item;
using Undying.Service;
using UnityEngine;
using Undying;

namespace Undying.Actor
{
    [System.Serializable]
    public class Collectible : GameActor
    {
        public bool picked;
    }

    public class HalloweenCollectibleBehaviour : MonoActorBehaviour<Collectible>, IPickable, Undying.Interaction.IInteractTarget
    {
        private Collectible _data;

        [SerializeField] private PickAnimationType animationType;
        [SerializeField] private string yarn;

        public override void Bind(Collectible actor)
        {
            _data = actor;
            onBind?.Invoke();
        }

        public override Collectible Get_NewActor()
        {
            return new Collectible
            {
                SerializeIdBytes = GetSerializedId(),
                ActorIdHash = GetActorId(),
                picked = false
            };
        }

        /// <summary>
        /// Reads the bound record, so Bind must have run.
        /// </summary>
        public bool Picked => _data.picked;

        public bool Picking { get; set; } = false;

        public PickAnimationType AnimationType => animationType;

        public Transform Anchor => transform;

        public bool CanBePick => true;

        public bool ForceGoToAnchor => false;

        /// <summary>
        /// Picking gives no inventory item. The effect is the shared counter and its side effects.
        /// </summary>
        public ItemInfo Item => ItemInfo.Null;

        public string InteractId => "InteractData_Common_Pick";

        public GameObject Entity => gameObject;

        [SerializeField] private UnityEngine.Events.UnityEvent onBind;
        [SerializeField] private UnityEngine.Events.UnityEvent onPick;
        public bool OnPick(Undying.IWorker picker)
        {

            // Any picker that is not a player gets false and nothing changes. NPCs are also
            // refused through CanBePickedByNpc.
            if (picker is Undying.GameCharacter.Player.IPlayer playerAsWorker)
            {
                _data.picked = true;
                // This counter is shared by every collectible rather than stored per card.
                Undying.Service.HalloweenService.PickedHalloweenItemCount++;
                AchievementService.UpdateRecord(SingletonData.AchievementDatabase.FindAchievementConfig("PickedHalloweenItemCount").dataId,
                    (int)Undying.Service.HalloweenService.PickedHalloweenItemCount);
                DialogueService.CheckAndStartYarnBubbleTalk(Undying.BubbleTalkTriggerType.Fixed200,
                    DialogueService.GetCommonTerms(yarn,playerAsWorker.GetMemberType()));
                // Shows the running count as a string argument.
                UIService.ShowInform("HalloweenCardGather", $"{HalloweenService.PickedHalloweenItemCount}");
                // The finish inform appears only when the count equals 5. The fifth pick shows
                // both informs, and a sixth pick shows only the gather inform with "6".
                if(Undying.Service.HalloweenService.PickedHalloweenItemCount == 5)
                UIService.ShowInform("HalloweenCardFinish");
                onPick?.Invoke();
                return true;
            }

            return false;
        }

        public bool CanBePickedByNpc => false;

        public void OnPickedByNpc()
        {
        }

        public bool AffectedBySymptom => false;

        public bool Available => true;

        public float InteractDistance => 10;

        public int Priority => 0;

        public string GetDialogTitle()
        {
            return LanguageService.GetTranslation("Interact_HalloweenCardTitle");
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
    }
}
