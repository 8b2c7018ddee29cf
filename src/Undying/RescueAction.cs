/*
 * Has the partner revive the main player while the main player is dying. It is usable only when
 * the partner is not flagged unable to rescue and the common inventory has an item that passes the
 * rescue filter. PrePerform plays an animation tied to this object's destroy token, takes one
 * rescue item and builds a RescueContext. Perform passes the animation's progress to the rescue
 * target, PostPerform completes the context and OnFailed cancels it; CanAbort returns false, so a
 * started rescue cannot be aborted.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using SGoap;
using Undying.GameCharacter;
using Undying.GameCharacter.Player;
using Undying.Inventory;
using Undying.Item;
using Undying.Service;
using UnityEngine;

namespace Undying
{
    public class RescueAction : Action, IPerformingAction
    {
        [SerializeField] private TimelineAnimationPlayerV2 animationPlayer;

        /// <summary>
        /// Reused list that EndQueryNoAlloc fills during IsUsable, so the check does not allocate a
        /// new list.
        /// </summary>
        private List<ItemReference> _queryResult;
        private RescueContext _rescueContext;
        
        /// <summary>
        /// Recomputed on each read, so the anchor follows the main player. The forward points from
        /// the partner toward the main player.
        /// </summary>
        public (Vector3 position, Vector3 forward, float offsetRange) ActionAnchor
        {
            get
            {
                IMainPlayer main = CharacterService.GetMainPlayer();
                IPartner partner = CharacterService.GetPartnerPlayer();
                return (main.Position, (main.Position - partner.Position), 0.5f);
            }
        }
        
        public float MoveSpeed => 3f;
        public bool SetDestinationContinuously => false;
        
        private void Awake()
        {
            _queryResult = new List<ItemReference>();
        }
        
        public override bool IsUsable()
        {
            IMainPlayer mainPlayer = CharacterService.GetMainPlayer();
            if (mainPlayer == null)
            {
                return false;
            }
            
            if (!mainPlayer.IsDying)
            {
                return false;
            }
            
            // A partner that does not implement IRescuer passes this check.
            if (CharacterService.GetPartnerPlayer() is IRescuer { CanRescue: false }){
                return false;
            }

            InventoryService.CommonInventory?.BeginQuery()
                .Where(InventoryUtils.RescueItemFilter)
                .EndQueryNoAlloc(_queryResult);
            if (_queryResult.Count == 0)
            {
                return false;
            }
            
            return base.IsUsable();
        }

        public override bool PrePerform()
        {
            IPartner partner = CharacterService.GetPartnerPlayer();
            animationPlayer.Play(gameObject.GetCancellationTokenOnDestroy(), partner);
            // Playback speed is the partner's action speed rate multiplied by the service's rescue
            // scale.
            float animationSpeedRate = partner.GetActionSpeedRate() * CodyService.RescueSpeedScale;
            animationPlayer.SetSpeed(animationSpeedRate);
            
            IMainPlayer mainPlayer = CharacterService.GetMainPlayer();
            // Takes one unit of the named item, and the result becomes the context's rescue tool.
            bool provided = InventoryService.CommonInventory.TryProvideItem("Item_Medicine_External_T01", 1, out ItemInfo rescueItem);

            _rescueContext = new RescueContext(mainPlayer as IRescueTarget, partner as IRescuer);
            _rescueContext.SetRescueToolItem(rescueItem);
            return true;
        }

        public override EActionStatus Perform()
        {
            // The rescue target gets the animation progress on each tick, before completion is
            // checked.
            _rescueContext.RescueTarget.UpdateRescueProgress(animationPlayer.GetProgress());
            
            if (!animationPlayer.Playing)
            {
                return EActionStatus.Success;
            }
            
            return EActionStatus.Running;
        }

        public override bool CanAbort()
        {
            return false;
        }

        public override bool PostPerform()
        {
            _rescueContext.Complete();
            _rescueContext = null;
            return true;
        }

        public override void OnFailed()
        {
            _rescueContext.Cancel();
            _rescueContext = null;
            
            animationPlayer.Stop();
        }
    }
}
