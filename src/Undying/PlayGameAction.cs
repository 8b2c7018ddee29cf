/*
 * Lets Cody play with a card from the common inventory while the home and idle sensors are both
 * true, with a 90 s cooldown between runs. A card is usable only when its endurance is at least 1.
 * PrePerform runs the same query again, keeps the first card and plays the animation on Cody. When
 * the animation finishes, PostPerform fires the play-game event and lowers that card's endurance.
 */
using System.Threading;
using Cysharp.Threading.Tasks;
using SGoap;
using Undying.GameCharacter.Player;
using Undying.Inventory;
using Undying.Item;
using Undying.Service;
using UnityAtoms.BaseAtoms;
using UnityEngine;
using UnityEngine.Serialization;

namespace Undying
{
    public class PlayGameAction : AIBasicAction, IDataBind<ObstacleAvoidanceAgent>
    {
        public override float CooldownTime => 90f;
        
        [SerializeField] private HomeSensor homeSensor;
        [FormerlySerializedAs("freeSensor")] [SerializeField] private IdleSensor idleSensor;
    
        [SerializeField] private AnimationPlayer animationPlayer;

        [SerializeField] private StringConstant playGameEvent;

        /// <summary>
        /// Amount passed, negated, to the card's ChangeEndurance each time a game finishes.
        /// </summary>
        [SerializeField] private float endurance = 1f;
        private ObstacleAvoidanceAgent avoidanceAgent;

        /// <summary>
        /// ItemReference.Null outside a run; set in PrePerform and reset after success or failure.
        /// </summary>
        private ItemReference card;

        public void Bind(ObstacleAvoidanceAgent context)
        {
            avoidanceAgent = context;
        }

        public override bool IsUsable()
        {
            if (!homeSensor.Value)
            {
                return false;
            }
        
            if (!idleSensor.Value)
            {
                return false;
            }

            IPlayer cody = CharacterService.GetCody();
            var cards = InventoryService.CommonInventory.BeginQuery()
                .AllExtTypeItem(ExtType.Card)
                .Where(x => x.GetEndurance() >= 1f)
                .EndQuery();

            if (cards.Count < 1)
            {
                return false;
            }
        
            return base.IsUsable();
        }
    
        public override bool PrePerform()
        {
            IPlayer cody = CharacterService.GetCody();
            var cards = InventoryService.CommonInventory.BeginQuery()
                .AllExtTypeItem(ExtType.Card)
                .Where(x => x.GetEndurance() >= 1f)
                .EndQuery();

            // Fails when the query returns an empty list; a null result skips this check and also
            // skips the card assignment.
            if (cards is { Count: < 1 })
            {
                return false;
            }

            // PrePerform takes the first card with at least 1 endurance, matching the filter in
            // IsUsable.
            if (cards != null) card = cards[0];
        
            animationPlayer.Play(CancellationToken.None, cody);
            return base.PrePerform();
        }
    
        public override EActionStatus Perform()
        {
            if (!animationPlayer.Playing)
            {
                return EActionStatus.Success;
            }
        
            return EActionStatus.Running;
        }
    
        public override bool PostPerform()
        {
            // The event is raised with "Cody" as the second argument, before the card is changed.
            EventService.Trigger(playGameEvent.Value, "Cody");
            card.ChangeEndurance(-endurance);
            card = ItemReference.Null;
            return base.PostPerform();
        }
    
        public override void OnFailed()
        {
            card = ItemReference.Null;
            animationPlayer.Stop();
        }
    }
}
