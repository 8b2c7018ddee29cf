/*
 * Main-player cook command that a partner can assist and that can be learned. After the shared
 * completion, it reports one interaction per output item, credited to both players when a partner
 * joined, then raises a craft event.
 */
using System;
using Undying.Actor;
using Undying.GameCharacter.Player;
using Undying.Service;
using UnityEngine;
namespace Undying
{
    public class MainPlayerAnlingCookCommand : MainPlayerCookCommand, IAssistableCommand, ILearnableCommand
    {
        public string StudyKey
        {
            get
            {
                if (!_isCleanWater)
                {
                    return "InteractData_Op_Plat_Food";
                }
                return "InteractData_Op_Plat_Food_CleanWater";
            }
        }
        public bool Assistable => true;
        /// <summary>
        /// An assisting partner stands at the platform's Cody anchor position and faces its forward
        /// direction.
        /// </summary>
        public (Vector3 position, Vector3 forward) AssistAnchor => new ValueTuple<Vector3, Vector3>(_cookPlatform.CodyAnchor.position, _cookPlatform.CodyAnchor.forward);
        /// <summary>
        /// Only OnPartnerJoin sets this, and nothing in this class clears it.
        /// </summary>
        public bool PartnerJoined { get; private set; }
        public void OnPartnerJoin()
        {
            PartnerJoined = true;
        }
        public MainPlayerAnlingCookCommand(IPlayer owner, UnityEngine.GameObject targetGameObject, bool isCleanWater, IMainPlayer mainPlayer, ICookPlatform cookPlatform, bool usePower, TimelineAnimationPlayerV2 animationPlayer)
            : base(owner, targetGameObject, isCleanWater, mainPlayer, cookPlatform, usePower, animationPlayer)
        {
        }
        protected override void OnComplete()
        {
            base.OnComplete();
            // An output of 3 triggers three interaction events, each tagged "Both" or the main
            // player's member type.
            for (int i = 0; i < output.count; i++)
            {
                EventService.TriggerInteract(CommandId, PartnerJoined ? "Both" : ((IPlayer)_mainPlayer).GetMemberType().ToString());
            }
            EventService.TriggerAnlingCraftEvent(output.itemId, output.count);
        }
    }
}
