/*
 * Gates and starts exploration of an ExploreHoleBehaviour that has not been discovered yet.
 * OnInteract first refuses at maximum hatred. When the main player is Anling it also checks the
 * partner's presence, health, sickness, hiding, distance and pressure, showing a dialogue bubble
 * for each refusal. Both player branches then need a dry battery in the common inventory. The
 * first successful attempt runs a tutorial performance before exploring. Later attempts consume
 * one battery right away, open the explore and Yarn conversation dialogs, and close the hole.
 */
using Undying.GameCharacter;
using Undying.GameCharacter.Player;
using Undying.Interaction;
using Undying.Inventory;
using Undying.Item;
using Undying.Service;
using UnityAtoms.BaseAtoms;
using UnityEngine;

namespace Undying
{
    public class ExploreHoleInteract : InteractOptionProvider
    {
        /// <summary>
        /// Combined with CodyService.HasLeave; when both are true, Anling cannot explore.
        /// </summary>
        [UnityEngine.SerializeField]
        private BoolVariable foundCody;

        /// <summary>
        /// Current Anling-to-partner distance, compared against partnerDistance.
        /// </summary>
        [UnityEngine.SerializeField]
        private FloatVariable anlingCodyDistance;

        /// <summary>
        /// Inclusive distance limit: with the default 5, a distance of 5.0 passes and 5.1 is
        /// refused.
        /// </summary>
        [UnityEngine.SerializeField]
        private float partnerDistance = 5f;

        protected override string ButtonString
        {
            get { return "FirstAction"; }
        }

        public override string Description
        {
            get { return LanguageService.GetTranslation("Interact_ExploreHole_Enter"); }
        }

        /// <summary>
        /// Offered only for an ExploreHoleBehaviour whose CheckDiscovered returns false; any other
        /// target, or a discovered hole, yields false.
        /// </summary>
        public override bool CheckInteract(Undying.Interaction.IInteractTarget interactTarget)
        {
            if (interactTarget is ExploreHoleBehaviour { } exploreHoleBehaviour)
            {
                if (!exploreHoleBehaviour.CheckDiscovered())
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Scans every item reference in the common inventory and succeeds on the first dry battery
        /// entry with a positive count. It does not consume anything.
        /// </summary>
        private bool CheckBattery()
        {
            foreach (var item in InventoryService.CommonInventory.GetAllItemReference())
            {
                if (item.ItemId == "Item_Material_BatteryDry_T01" && item.Count > 0)
                {
                    return true;
                }
            }

            return false;
        }

        public override void OnInteract(Undying.Interaction.IInteractTarget interactTarget,
            System.Threading.CancellationTokenSource tokenSource)
        {
            if (interactTarget is ExploreHoleBehaviour exploreHoleBehaviour)
            {
                // Only the max-hatred flag is used; the percentage is discarded. This check comes
                // before any player-specific rule, so it refuses both branches.
                HUD_MainHatred.Instance.GetHatredPercentage(out _, out bool isMaxHatred);
                if (isMaxHatred)
                {
                    DialogueService.ShowDangerCantExploreHoleBubble();
                    return;
                }
                if (CharacterService.GetMainPlayer() is IMainPlayerAnling anling)
                {
                    if (!(CharacterService.GetPartnerPlayer() is IPartner partner))
                    {
                        DialogueService.ShowCodyCantExploreHoleBubble();
                        return;
                    }
                    else if (partner.IsDying)
                    {
                        DialogueService.ShowCodyDyingCantExploreHoleBubble();
                        return;
                    }

                    // Each condition below is computed before any bubble is chosen, so their order
                    // of evaluation does not affect the result.
                    bool hasFoundCody = CodyService.HasLeave && foundCody.Value;
                    bool cant = partner.IsSickness || CodyService.IsSickness;
                    // At or above the upper limit counts as scared: with a limit of 100, a value
                    // of 100 already refuses.
                    bool cantByScare = CodyService.GetAttributeValue("Pressure") >=
                                       CodyService.GetAttributeUpperLimit("Pressure");
                    bool cantByHidden = false;
                    bool canByDistance = anlingCodyDistance.Value <= partnerDistance;
                    if (partner is ICody cody)
                    {
                        cantByHidden = cody.CheckInHidePoint();
                    }

                    // Found-away, sickness, hiding and distance failures all fall through to the
                    // generic bubble in the else branch. Pressure is checked only after they pass,
                    // so a scared partner who is also too far away gets the generic message.
                    if (!hasFoundCody && !cant && !cantByHidden && canByDistance)
                    {
                        if (cantByScare)
                        {
                            DialogueService.ShowCodyScareCantExploreHoleBubble();
                            return;
                        }

                        if (!CheckBattery())
                        {
                            DialogueService.ShowNoBatteryCantExploreHoleBubble();
                            return;
                        }

                        // The tutorial flag defaults to false. The first time, the tutorial
                        // performance does the battery use and dialog opening itself, so this path
                        // returns without consuming anything.
                        if (!BlackboardService.GetBool("Tutorial_CodyHoleExplore", false))
                        {
                            OnPlayCodyHoleFirstly(exploreHoleBehaviour);
                            return;
                        }

                        // One battery is taken before the dialogs open. The out item is not used
                        // afterwards.
                        InventoryService.TryProvideInventoryItem("Item_Material_BatteryDry_T01", 1, null, out var item);
                        GameUI.Instance.Dialog.Show("Dialog_ExploreHole").SendData(exploreHoleBehaviour);
                        GameUI.Instance.Dialog.Show("Dialog_YarnConversation").SendData(exploreHoleBehaviour.yarn,
                            exploreHoleBehaviour.yarnStartNode);
                        exploreHoleBehaviour.CloseCodyHole();
                        return;
                    }
                    else
                    {
                        DialogueService.ShowCodyCantExploreHoleBubble();
                        return;
                    }
                }
                else
                {
                    // Unlike the Anling branch, a missing battery here returns with no bubble.
                    if (!CheckBattery())
                    {
                        return;
                    }

                    if (!BlackboardService.GetBool("Tutorial_CodyHoleExplore", false))
                    {
                        OnPlayCodyHoleFirstly(exploreHoleBehaviour);
                        return;
                    }

                    InventoryService.TryProvideInventoryItem("Item_Material_BatteryDry_T01", 1, null, out var item);
                    GameUI.Instance.Dialog.Show("Dialog_ExploreHole").SendData(exploreHoleBehaviour);
                    GameUI.Instance.Dialog.Show("Dialog_YarnConversation").SendData(exploreHoleBehaviour.yarn,
                        exploreHoleBehaviour.yarnStartNode);
                    exploreHoleBehaviour.CloseCodyHole();
                }
            }
        }

        /// <summary>
        /// Queues a performance that shows the tutorial and then runs the same explore sequence as
        /// OnInteract. The captured local state drives its second delegate: 0 before the first
        /// delegate runs, 1 while the tutorial is open, 2 while the explore dialogs are open, and 3
        /// when done.
        /// </summary>
        private void OnPlayCodyHoleFirstly(ExploreHoleBehaviour behavior)
        {
            int state = 0;
            PerformanceService.AddPerformanceToQueue(new GameCharacter.Performance.CustomPerformance(() =>
            {
                GameUI.Instance.Dialog.Show("Dialog_Tutorial").SendData("Tutorial_CodyHoleExplore");
                state = 1;
            },
            () =>
            {
                switch (state)
                {
                    case 1:
                    {
                        // Waits until every dialog, including the tutorial, is closed. Only then
                        // does it set the tutorial flag, so an unfinished tutorial is shown again
                        // next time.
                        if (GameUI.Instance.Dialog.ShowingDialogCount == 0)
                        {
                            BlackboardService.SetBool("Tutorial_CodyHoleExplore", true);

                            InventoryService.TryProvideInventoryItem("Item_Material_BatteryDry_T01", 1, null,
                                out var item);
                            GameUI.Instance.Dialog.Show("Dialog_ExploreHole").SendData(behavior);
                            GameUI.Instance.Dialog.Show("Dialog_YarnConversation").SendData(behavior.yarn,
                                behavior.yarnStartNode);
                            behavior.CloseCodyHole();
                            state = 2;
                        }

                        break;
                    }
                    case 2:
                    {
                        // Returns true exactly once, when the explore dialogs have all closed. In
                        // states 0 and 3 it returns false.
                        if (GameUI.Instance.Dialog.ShowingDialogCount == 0)
                        {
                            state = 3;
                            return true;
                        }

                        break;
                    }
                    default: return false;
                }

                return false;
            }, null, null));
        }
    }
}
