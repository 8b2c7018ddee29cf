/*
 * Defines a craft command that runs an optional callback when accepted and cannot be interrupted
 * manually.
 */
using System;
using Cysharp.Threading.Tasks;
using Undying.Actor;
using Undying.GameCharacter.Player;
using Undying.Interaction;
using UnityEngine;
using Undying.Service;
using Undying.GameCharacter;
using Undying;

namespace Undying
{
    public class PartnerCraftCommand : CraftCommand,IInterruptableCommand
    {
        public Action OnAcceptCallback;
        public PartnerCraftCommand(IPlayer owner, GameObject targetGameObject, ICraftPlatform craftPlatform, string recipeId, bool costPower, int craftCount) 
            : base(owner,targetGameObject,craftPlatform, recipeId,costPower,craftCount)
        {
            
        }
        
        protected override void BeforeAccept()
        {
            base.BeforeAccept();
            // The callback runs after the base acceptance step and may be left null.
            OnAcceptCallback?.Invoke();
        }

        /// <summary>
        /// Always false, so this command is never offered for manual interruption.
        /// </summary>
        public bool CanManualInterrupt => false;
    }
}
