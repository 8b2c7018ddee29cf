/*
 * A command telling the partner to disassemble at a platform, holding the work type and the item
 * being worked on. OnAcceptCallback runs after the base accept step. Aborting returns WorkingItem
 * to the owner before the base abort runs. The command cannot be interrupted manually.
 */
using System;
using Undying.Actor;
using Undying.GameCharacter.Player;
using Undying.Item;
using UnityEngine;
using Undying.Service;
using Object = System.Object;

namespace Undying
{
    public class PartnerDisassembleCommand : CharacterCommandBase, IInterruptableCommand
    {
        public WorkType CurrentWorkType { get; private set; }

        /// <summary>
        /// Settable; DisassembleAction.PrePerform reads it as the item to process.
        /// </summary>
        public ItemInfo WorkingItem { get; set; }

        private readonly DisassemblePlatformBehaviour _disassemblePlatform;

        public PartnerDisassembleCommand(IPlayer owner, GameObject targetGameObject, DisassemblePlatformBehaviour disassemblePlatform, WorkType workType, ItemInfo item)
            : base(owner, targetGameObject)
        {
            _disassemblePlatform = disassemblePlatform;
            CurrentWorkType = workType;
            WorkingItem = item;
        }
        
        public Action OnAcceptCallback;

        protected override void BeforeAccept()
        {
            base.BeforeAccept();
            OnAcceptCallback?.Invoke();
        }

        protected override void OnAbort()
        {
            ItemService.ReturnItem(WorkingItem, Owner);
            base.OnAbort();
        }

        public bool CanManualInterrupt => false;
    }
}
