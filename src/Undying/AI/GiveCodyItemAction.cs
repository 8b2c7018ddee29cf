/*
 * AI action that drops a random item for Cody when the shared desiredCareBehaviour choice is 1.
 * IsUsable also needs no battle and a game day since the stored care time, which choosing 1
 * doesn't update. Perform drops the item at this object in one step and succeeds. PostPerform then
 * records the care time and resets the choice to -1 so a new daily choice can be made.
 */
using System.Diagnostics;
using Undying.GameCharacter;
using Undying.GameCharacter.Player;
using Undying.Item;
using Undying.Service;
using UnityAtoms.BaseAtoms;
using UnityEngine;

namespace Undying.AI
{
    public class GiveCodyItemAction: SGoap.Action, IPerformingAction, IDataBind<CharacterAIAgent>
    {
        private CharacterAIAgent _aiAgent;
        
        [SerializeField]
        private DropItemConfig[] itemConfig;

        [SerializeField]
        private IntVariable desiredCareBehaviour;
        
        [SerializeField]
        private YarnProgram conversation;

        [SerializeField]
        private BoolVariable inBattle;
        
        public (Vector3 position, Vector3 forward, float offsetRange) ActionAnchor 
        {
            get
            {
                // Tracks Cody's current position, with this object's own forward, and falls back
                // to this object's pose when Cody is missing.
                var cody = CharacterService.GetCody();
                if (cody == null)
                {
                    return (transform.position, transform.forward, 1f);
                }
                return (cody.Position, transform.forward, 1f);
            }
        }

        public float MoveSpeed => 3;
        /// <summary>
        /// True here, unlike CallCodyComeAction, matching an anchor that moves with Cody.
        /// </summary>
        public bool SetDestinationContinuously => true;

        private Stopwatch _dialogueCooldown;

        private bool _yarnShowed;

        public void Bind(CharacterAIAgent context)
        {
            _aiAgent = context;
        }

        private void Start()
        {
            _dialogueCooldown = new Stopwatch();
            _dialogueCooldown.Start();
        }

        private void FixedUpdate()
        {
            if (_aiAgent == null)
            {
                return;
            }
            
            // Like CallCodyComeAction, talks only while queued: the HereYouAreCody conversation
            // plays once when Cody is zombie-weak, and otherwise a bubble talk is gated by the
            // stopwatch.
            if (!_aiAgent.StoredActionQueue.Contains(this))
            {
                return;
            }

            if (CodyService.IsZombieWeak && !_yarnShowed)
            {
                DialogueService.StartConversation(conversation, "HereYouAreCody");
                _yarnShowed = true;
            }
            else
            {
                if (_dialogueCooldown.Elapsed.Seconds > 3)
                {
                    DialogueService.CheckAndStartYarnBubbleTalk(BubbleTalkTriggerType.CodyRelated, "GiveItem",null);
                    _dialogueCooldown.Restart();
                }
            }
        }

        public override bool IsUsable()
        {
            if (inBattle.Value)
            {
                return false;
            }
            if (desiredCareBehaviour.Value != 1)
            {
                return false;
            }

            var nowTotalSeconds = TimeService.GetGameTotalSeconds();
            var lastGiveItemTotalSeconds = AnlingService.GetZombieAnlingCareCodyTime();
            // Checked again here because the choice alone doesn't show that a day has passed since
            // the last recorded care.
            if (nowTotalSeconds - lastGiveItemTotalSeconds < TimeService.SecondsPerDay)
            {
                return false;
            }
            return base.IsUsable();
        }
        
        public override bool PrePerform()
        {
            return true;
        }

        public override SGoap.EActionStatus Perform()
        {
            // Picks one entry from the drop configs and drops it at this object's position.
            ItemService.DropItem(ItemService.GetRandomItemFromDropConfig(itemConfig), transform.position, true);
            return SGoap.EActionStatus.Success;
        }

        public override bool PostPerform()
        {
            AnlingService.SetZombieAnlingCareCodyTime(TimeService.GetGameTotalSeconds());
            desiredCareBehaviour.Value = -1;
            return true;
        }
    }
}
