/*
 * Lets the player send partner Cody to repair a fixable object. GetButtonString picks the input
 * binding: megaphone towers use SecondAction, and so do car engines while the player car is at
 * level 3. Other fixables use the button configured for their FixInteractId, and any other target
 * gets FirstAction. CheckInteract rejects objects that are already fixed and water sources whose
 * CanFix is false, and it sets the tip term. OnCodyInteract requires the independent repair skill
 * and checks the inventory against every item requirement. It then either shows a bubble listing
 * the missing item names or calls Cody to fix the object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Undying.Actor;
using Undying.GameCharacter;
using Undying.Interaction;
using Undying.Inventory;
using Undying.Service;
using Undying.UI;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;

namespace Undying
{
    public class CallCodyFixInteract : CallCodyInteractBase
    {
        private InteractTipGenerator _tipGenerator;

        public override string Description => _tipGenerator.Result;

        private void Start()
        {
            _tipGenerator = new InteractTipGenerator();
        }

        public override string GetButtonString(IInteractTarget interactTarget)
        {
            if (interactTarget is IFixableObjectBehaviour fixableObject)
            {
                if (fixableObject is MegaphoneTowerBehaviour)
                {
                    return "SecondAction";
                }

                if (interactTarget is CarEngineBehaviour && PlayerCarService.GetCurrentLevel() == 3)
                {
                    return "SecondAction";
                }

                return InteractService.GetPartnerInteractButton(fixableObject.FixInteractId);
            }

            return "FirstAction";
        }

        public override bool CheckInteract(IInteractTarget interactTarget)
        {
            if (interactTarget is IFixableObjectBehaviour fixableObject)
            {
                // This property pattern matches only a WaterSourceBehaviour whose CanFix is false.
                // Other water sources fall through to the HasFixed check.
                if (fixableObject is WaterSourceBehaviour { CanFix: false })
                {
                    return false;
                }

                if (fixableObject.HasFixed)
                {
                    return false;
                }

                _tipGenerator.MemberType = MemberType.Cody;

                // The object decides where its term comes from: either the description term looked
                // up by FixInteractId, or its own FixInteractNameTerm.
                _tipGenerator.Term = fixableObject.GetFixInteractNameTermByInteractId
                    ? InteractService.GetInteractDescriptionTerm(fixableObject.FixInteractId)
                    : fixableObject.FixInteractNameTerm;

                return true;
            }

            return false;
        }

        protected override void OnCodyInteract(IInteractTarget interactTarget, CancellationTokenSource tokenSource)
        {
            if (interactTarget is IFixableObjectBehaviour fixableObj)
            {
                var partnerPlayer = CharacterService.GetPartnerPlayer();
                
                if (partnerPlayer is IPartnerCody partnerCody)
                {
                    //独立修复必须检查解锁,这时候找到的合理位置
                    string[] needHomeResourceLevel = fixableObj.GameObject
                        .GetComponent<UseHomeResources>()?
                        .GetStoragesLevel();
                    
                    //尝试解锁
                    if (!CodyService.CheckSkillUnlockedOrShowTip(CodyService.IndependentlyRepairUpgradeSkillLimit))
                    {
                        // While the repair skill is locked, nothing is counted and Cody is not
                        // called.
                        return;
                    }

                    var fixItemRequirement = fixableObj.ItemRequirement;
                    var itemHasNotEnoughNames = new List<string>();
                    // Collects the name of every requirement whose inventory count, queried with
                    // needHomeResourceLevel, is below the required count. For example, needing 3
                    // while holding 2 adds that item's name.
                    foreach (var itemRequirement in fixItemRequirement)
                    {
                        if (InventoryService.GetInventoryItemCount(itemRequirement.ItemId,
                                needHomeResourceLevel) < itemRequirement.Count)
                        {
                            itemHasNotEnoughNames.Add(ItemService.GetItemName(itemRequirement.ItemId));
                        }
                    }

                    if (itemHasNotEnoughNames.Count > 0)
                    {
                        // Builds one string such as <color=#D64C00><b>A, B</b></color> for two
                        // missing items A and B, with ", " inserted only between names.
                        StringBuilder stringBuilder = new StringBuilder();
                        stringBuilder.Append("<color=#D64C00><b>");
                        for (int i = 0; i < itemHasNotEnoughNames.Count; i++)
                        {
                            if (i != 0)
                            {
                                stringBuilder.Append(", ");
                            }

                            stringBuilder.Append(itemHasNotEnoughNames[i]);
                        }

                        stringBuilder.Append("</b></color>");
                        DialogueService.ShowNeedItemBubble(partnerPlayer.GetMemberType(), stringBuilder.ToString());
                        // Cody is not called while any item is missing.
                        return;
                    }

                    var callResult = partnerCody.BeCallToFix(fixableObj.GameObject);
                }
            }
        }
    }
}
