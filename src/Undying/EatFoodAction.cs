/*
 * Lets the partner consume or set down an item queued by Request. IsUsable stays false until an
 * item is queued, and PrePerform moves it into _usingItem and clears the queue so the same request
 * is not used twice. Items flagged to be placed on the ground or stored play a place animation.
 * Other items pick a timeline from their animation name, spawn matching VFX and sound, and apply
 * the food effect at once. Perform waits for both players to stop; PostPerform raises the eat
 * event or places the item, and OnFailed hands placeable items back.
 */
using System.Threading;
using Undying.GameCharacter;
using Undying.Inventory;
using Undying.Item;
using Undying.Service;
using Undying.Sound;
using Undying.Utils;
using UnityAtoms.BaseAtoms;
using UnityEngine;
using UnityEngine.Playables;

namespace Undying
{
    public class EatFoodAction : AIBasicAction
    {
        [SerializeField]
        private AnlingZombiePartnerController character;
        [SerializeField]
        private TimelineAnimationPlayerV2 animationPlayer;
        [SerializeField]
        private PlayableDirector eatDirector;
        [SerializeField]
        private PlayableDirector drinkDirector;
        [SerializeField]
        private PlayableDirector healDirector;
        [SerializeField]
        private AnimationPlayer placeItemAnimationPlayer;
        [SerializeField]
        private StringPairEventReference eatFoodEvent;
        
        /// <summary>
        /// Item queued by Request; ItemInfo.Null means nothing is waiting.
        /// </summary>
        private ItemInfo _waitUseItem;
        /// <summary>
        /// Item taken by the current run; PostPerform and OnFailed read it again, and PostPerform
        /// resets it to ItemInfo.Null.
        /// </summary>
        private ItemInfo _usingItem;
        
        public override bool IsUsable()
        {
            if (_waitUseItem.Equals(ItemInfo.Null))
            {
                return false;
            }
            
            return base.IsUsable();
        }

        public override bool PrePerform()
        {
            _usingItem = _waitUseItem;
            _waitUseItem = ItemInfo.Null;
            
            IPartner partner = CharacterService.GetPartnerPlayer();

            ItemData itemData = SingletonData.ItemDatabase.GetPrototype(_usingItem.itemId);
            if(itemData.CheckExtType(ExtType.PlaceOnGround) || itemData.CheckExtType(ExtType.PutStore))
            {
                placeItemAnimationPlayer.Play(CancellationToken.None, partner);
            }
            else
            {
                // An _Animation value other than these three spawns no VFX and leaves
                // animationPlayer on whichever director it last had.
                switch (itemData._Animation)
                {
                    case "eat":
                        FXService.CreateAnyFX("VFX_Gameplay_UseItem_Food", partner.GetTransform().position, partner.GetTransform());
                        animationPlayer.SetDirector(eatDirector);
                        break;
                    case "drink":
                        FXService.CreateAnyFX("VFX_Gameplay_UseItem_Drink", partner.GetTransform().position, partner.GetTransform());
                        animationPlayer.SetDirector(drinkDirector);
                        break;
                    case "heal":
                        FXService.CreateAnyFX("VFX_Gameplay_UseItem_Med", partner.GetTransform().position, partner.GetTransform());
                        animationPlayer.SetDirector(healDirector);
                        break;
                }
                animationPlayer.Play(CancellationToken.None, partner);
                
                // Only "eat" and "drink" have a sound; "heal" plays none.
                switch (itemData._Animation)
                {
                    case "eat":
                        SoundPlayer.PlayOneShotAttached("event:/SFX/AnlingCody/Anling Eat", partner.GetTransform().gameObject);
                        break;
                    case "drink":
                        SoundPlayer.PlayOneShotAttached("event:/SFX/AnlingCody/Cody Drink", partner.GetTransform().gameObject);
                        break;
                }
                // Applied when the animation starts, and nothing in this class undoes it if the
                // action later fails.
                character.ApplyFoodEffect(_usingItem.itemId);

                // Substring match on the item id, so any id containing "Rotten" or "Chocolate"
                // counts, and an id containing both triggers both events.
                if (_usingItem.itemId.Contains("Rotten"))
                {
                    CodyAffectionEventService.CallCodyAffectionEvent(CodyAffectionEventName.EatRottenFood);
                }
                if (_usingItem.itemId.Contains("Chocolate"))
                {
                    CodyAffectionEventService.CallCodyAffectionEvent(CodyAffectionEventName.EatChocolate);
                }
            }
            
            // Raised for both branches, including items that are only placed.
            EventService.TriggerUseFoodEvent(_usingItem.itemId, "Cody");
            return base.PrePerform();
        }

        public override SGoap.EActionStatus Perform()
        {
            if (animationPlayer.Playing || placeItemAnimationPlayer.Playing)
            {
                return SGoap.EActionStatus.Running;
            }
            
            return SGoap.EActionStatus.Success;
        }

        public override bool PostPerform()
        {
            IPartner partner = CharacterService.GetPartnerPlayer();

            ItemData itemData = SingletonData.ItemDatabase.GetPrototype(_usingItem.itemId);
            
            // Eat is checked first, so an item with both Eat and a place flag raises the event and
            // is not placed.
            if(itemData.CheckExtType(ExtType.Eat))
            {
                StringPair stringPair = new StringPair()
                {
                    Item1 = _usingItem.itemId,
                    Item2 = partner.GetMemberType().ToString()
                };
                eatFoodEvent.Event.Raise(stringPair);
            }
            else if(itemData.CheckExtType(ExtType.PutStore) || itemData.CheckExtType(ExtType.PlaceOnGround))
            {
                Vector3 pos = partner.GetTransform().transform.position;
                ItemService.PlaceItem(_usingItem, pos);
            }
            
            _usingItem = ItemInfo.Null;
            return base.PostPerform();
        }

        public override void OnFailed()
        {
            ItemData itemData = SingletonData.ItemDatabase.GetPrototype(_usingItem.itemId);
            if(itemData.CheckExtType(ExtType.PutStore) || itemData.CheckExtType(ExtType.PlaceOnGround))
            {
                IPartner partner = CharacterService.GetPartnerPlayer();
                // Gives the item back to the partner; if the partner cannot take it, it is dropped
                // at a random point around the partner.
                if (!partner.TryReceiveItem(_usingItem, out _))
                {
                    ItemService.DropItemAtCircleRandom(_usingItem, partner.Position);
                }
            }
            // Only animationPlayer is stopped here; placeItemAnimationPlayer is left as it is.
            animationPlayer.Stop();
            base.OnFailed();
        }

        public void Request(ItemInfo item)
        {
            _waitUseItem = item;
        }
    }
}
