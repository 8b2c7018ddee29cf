/*
 * Gives an NPC one "give food" interaction option. Clicking it opens the item-requirement dialog
 * in give-item mode with this point as its data, and the dialog reads the wanted item, title and
 * description through the public getters. SuccessGive then enables a behaviour tree and ticks it
 * at once. Awake builds the option, translating its description at that moment, and registers this
 * object as its own option provider.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BehaviorDesigner.Runtime;
using Sirenix.OdinInspector;
using Undying.Interaction;
using UnityEngine;
using UnityEngine.Serialization;

namespace Undying
{
    public class NpcInteractionPoint : Undying.Interaction.InteractionPointBase, ILegacyInteractionOptionsProvider
    {
        [SerializeField]
        private BehaviorTree giveItemSuccessBH;
        /// <summary>
        /// Keeps values that were serialized under the old field name when existing scenes and
        /// prefabs load.
        /// </summary>
        [SerializeField]
        [FormerlySerializedAs("givedItem")]
        private Item.ItemInfo givenItem;
        [SerializeField]
        private Vector3 offset;
        [SerializeField]
        string _panel_title;
        [SerializeField]
        string _panel_des;
        
        private List<Undying.Interaction.InteractSystem.LegacyInteractOption> _interactOptions;

        private void Awake()
        {
            _interactOptions = new List<Undying.Interaction.InteractSystem.LegacyInteractOption>
            {
                new Undying.Interaction.InteractSystem.LegacyInteractOption("InteractData_Common_GiveFood", 
                    Language.GetTheTranslation(InteractService.GetInteractDescriptionTerm("InteractData_Common_GiveFood")),
                    OnGiveItemBubbleClick)
            };
            SetInteractOptionProvider(this);
        }

        private void OnGiveItemBubbleClick()
        {
            GameUI.Instance.Dialog.Show("Dialog_ItemRequirement").SendData(ItemRequirementType.GiveItem,this);
        }
        public Undying.Item.ItemInfo GetItem => givenItem;
        public string GetPanelTitle => _panel_title;
        public string GetPanelDes => _panel_des;

        public void SuccessGive()
        {
            giveItemSuccessBH.EnableBehavior();
            // The tree is ticked right after it is enabled, so it runs once within this call.
            BehaviorManager.instance.Tick(giveItemSuccessBH);
        }

        /// <summary>
        /// Select is lazy, so each enumeration builds new instances. All are marked Available, and
        /// each legacy callback becomes the Action.
        /// </summary>
        IEnumerable<InteractOptionInstance> ILegacyInteractionOptionsProvider.GetInteractOptions()
        {
            return _interactOptions.Select(x => new InteractOptionInstance
            {
                ButtonString = x.ButtonString,
                IsHold = x.IsHold,
                State = InteractOptionState.Available,
                Description = x.Description,
                Action = x.OnInteract
            });
        }

        public string GetInteractOptionTitle()
        {
            return "";
        }
    }
}
