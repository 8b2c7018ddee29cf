/*
 * Provides the mining option for ore targets and carries out mining as a queued player command.
 * CheckInteract refreshes the prompt text and the held item count. OnInteract requires either the
 * pickaxe or, when a CantUseTool buff forces bare hands, enough Hp. It then pushes a command that
 * runs a timed animation while publishing progress to the ore, and on completion pays Hp or tool
 * durability and breaks the ore. The ore being mined is held in a field shared by MiningAsync, the
 * Progress setter and NotifyHit.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;
using Undying.Actor;
using Undying.GameCharacter;
using Undying.GameCharacter.Player;
using Undying.Interaction;
using Undying.Inventory;
using Undying.Service;

namespace Undying
{
    public class MiningInteract : InteractOptionProvider, IInteractItemProvider
    {
        [SerializeField]
        private TimelineAnimationPlayerV2 animationPlayer;

        [SerializeField]
        private UnityAtoms.BaseAtoms.FloatConstant freehandOperationCostHp;
        /// <summary>
        /// Item requirement data: one pickaxe of the given id, with the second and third slots
        /// empty. HaveCount exposes the array that SetHaveItemCount fills.
        /// </summary>
        public InteractItemProvideType Type => InteractItemProvideType.Progress;
        public bool IsGroup => false;
        public string NeedItemId => "Item_Weapon_Melee_Pickaxe_T01";
        public int NeedCount => 1;
        public string NeedItemId2 { get; } = string.Empty;
        public int NeedCount2 { get; }
        public string NeedItemId3 { get; } = string.Empty;
        public int NeedCount3 { get; }
        public bool UseHomeResource { get; }
        public int[] HaveCount => itemHaveCount;
        public bool Active { get; } = true;

        public float EnduranceCost => 1;

        private int[] itemHaveCount = new int[3];

        /// <summary>
        /// Fills slot i of itemHaveCount from the inventory, using the group and endurance count
        /// only when IsGroup is set, which it never is here, so storageLevels goes unused. The loop
        /// stops after the first slot whose item id is empty. With NeedItemId2 empty, slot 1 is
        /// written and slot 2 is never written.
        /// </summary>
        public void SetHaveItemCount(string[] storageLevels = null)
        {
            for (int i = 0; i < 3; i++)
            {
                string itemId;
                switch (i)
                {
                    case 0:
                        itemId = NeedItemId;
                        itemHaveCount[0] = IsGroup
                            ? InventoryService.GetInventoryItemCountWithGroupIdConsiderEndurance(itemId, storageLevels)
                            : InventoryService.GetInventoryItemCount(itemId);
                        break;
                    case 1:
                        itemId = NeedItemId2;
                        itemHaveCount[1] = IsGroup
                            ? InventoryService.GetInventoryItemCountWithGroupIdConsiderEndurance(itemId, storageLevels)
                            : InventoryService.GetInventoryItemCount(itemId);
                        break;
                    case 2:
                        itemId = NeedItemId3;
                        itemHaveCount[2] = IsGroup
                            ? InventoryService.GetInventoryItemCountWithGroupIdConsiderEndurance(itemId, storageLevels)
                            : InventoryService.GetInventoryItemCount(itemId);
                        break;
                    default:
                        itemId = null;
                        break;
                }

                if (string.IsNullOrEmpty(itemId))
                {
                    break;
                }
            }
        }
        
        private InteractTipGenerator _tipGenerator;

        /// <summary>
        /// Reads the cached prompt, so Start must have created the generator first.
        /// </summary>
        public override string Description => _tipGenerator.Result;

        /// <summary>
        /// -1 means no mining is in progress; during mining this holds the animation's progress.
        /// </summary>
        private float _progress = -1;

        private OreBehaviour _oreCache;
        private IProgressReader _readerCache;

        public float Progress
        {
            get => _progress;
            // Each assignment is mirrored to the cached ore's _Progress.
            private set
            {
                _progress = value;
                if (_oreCache != null)
                {
                    _oreCache._Progress = Progress;
                }
            }
        }

        private void Start()
        {
            // Setting Term builds the first prompt, with MemberType still None.
            _tipGenerator = new InteractTipGenerator();
            _tipGenerator.Term = "InteractData_Mine";
        }

        public override string GetButtonString(IInteractTarget interactTarget)
        {
            return "FirstAction";
        }

        public override bool CheckInteract(IInteractTarget interactTarget)
        {
            if (interactTarget is OreBehaviour)
            {
                // This is the main player's member type, which Refresh compares with the type it
                // reads through IPlayer; when the two match, the name slot is left empty.
                _tipGenerator.MemberType = CharacterService.GetMainPlayer().GetMemberType();
                SetHaveItemCount();
                return true;
            }

            return false;
        }

        public override void OnInteract(IInteractTarget interactTarget, CancellationTokenSource tokenSource)
        {
            if (interactTarget is OreBehaviour oreBehaviour)
            {
                IMainPlayer mainPlayer = CharacterService.GetMainPlayer();
                // A CantUseTool buff switches to bare-hand mining, which skips the pickaxe lookup
                // and costs Hp instead.
                var cantUseTool = mainPlayer.GetBuff("CantUseTool");
                var freeHand = cantUseTool != null;
                var level = SymptomLevelType.S;
                var symptomId = cantUseTool != null ? cantUseTool.BuffSource : string.Empty;
                var toolItemRef = ItemReference.Null;
                if (freeHand)
                {
                    // Bare-hand mining needs Hp strictly above the cost. With a cost of 5, Hp 5 is
                    // refused with the symptom inform, while Hp 6 proceeds and drops to 1 after a
                    // completed mine.
                    if (mainPlayer.GetAttributeValue("Hp") <= freehandOperationCostHp.Value)
                    {
                        level = AnlingService.GetBuffSourceLevel(cantUseTool);
                        var symptomTitle = AnlingService.GetSymptomTitle(symptomId, level);
                        var symptomIcon = AnlingService.GetSymptomIcon(symptomId);
                        UIService.ShowInformWithSprite("BuffBanBehavior", new[] { symptomTitle }, symptomIcon);
                        return;
                    }
                }
                else
                {
                    // When tools are allowed, a pickaxe with the needed id and count must be
                    // found; otherwise the need-item bubble is shown and no command is queued.
                    if (!mainPlayer.FindToolWithItemId(NeedItemId, NeedCount, out toolItemRef))
                    {
                        string itemName = ItemService.GetItemName(NeedItemId);
                        DialogueService.ShowNeedItemBubble(mainPlayer.GetMemberType(), itemName);
                        return;
                    }
                }

                var token = tokenSource.Token;

                var commandQueueItem = new LearnableGeneralCommand(mainPlayer, oreBehaviour.gameObject)
                {
                    CommandType = "InteractData_Mine",
                    LazyTask = UniTask.Lazy(async () =>
                    {
                        // The tool stays locked while mining runs and is unlocked once MiningAsync
                        // returns, whether or not the run was cancelled.
                        if (!freeHand)
                        {
                            toolItemRef.Lock();
                        }

                        await MiningAsync(oreBehaviour, mainPlayer, token);
                        if (!freeHand)
                        {
                            toolItemRef.Unlock();
                        }

                        // Costs, ore breakage and the interact event apply only to an uncancelled
                        // run. Bare hands give no extra output; otherwise the extra count comes
                        // from the tool's item info.
                        if (!token.IsCancellationRequested)
                        {
                            int additionalOutputCount = freeHand
                                ? 0
                                : ItemService.CalculateMiningAdditionalOutputCount(toolItemRef.GetItemInfo());
                            if (freeHand)
                            {
                                var cost = freehandOperationCostHp.Value;
                                mainPlayer.AddAttributeValue("Hp", -cost);
                                AnlingService.ShowReduceHpInform(symptomId, level, cost);
                            }
                            else
                            {
                                // 玩家操作耐久度损失
                                int durabilityCost = oreBehaviour.CalculateEnduranceCost();
                                toolItemRef.ChangeEndurance(-durabilityCost);
                            }

                            oreBehaviour.Break(additionalOutputCount);
                            EventService.TriggerInteract("InteractData_Mine", mainPlayer.GetMemberType().ToString());
                        }
                    }),
                    CancelTokenSource = tokenSource,
                };

                if (mainPlayer.CheckCanPushCommand(commandQueueItem))
                {
                    mainPlayer.PushCommand(commandQueueItem);
                }
            }
        }

        /// <summary>
        /// Acts only while an ore is cached: it triggers that ore's hit reaction and plays the
        /// pickaxe sound at its position.
        /// </summary>
        public void NotifyHit()
        {
            if (_oreCache != null)
            {
                _oreCache.OnHit();
                SoundService.PlaySFX3DOneShot("event:/SFXV2/CharPlayerInteract/PickaxeMining", _oreCache.transform.position);
            }
        }

        /// <summary>
        /// Caches the ore and turns the player toward it. It then starts the animation without
        /// awaiting it and copies its progress every frame until it stops playing or the token is
        /// cancelled. Progress returns to -1 afterwards, but the ore stays cached.
        /// </summary>
        private async UniTask MiningAsync(OreBehaviour oreBehaviour, IMainPlayer player,
            CancellationToken token)
        {
            _oreCache = oreBehaviour;
            await player.RotateToAsync(oreBehaviour.transform.position, token);
            Progress = 0;
            animationPlayer.Play(token, player).Forget();
            while (animationPlayer.Playing)
            {
                if (token.IsCancellationRequested)
                {
                    break;
                }

                Progress = animationPlayer.GetProgress();
                await UniTask.Yield();
            }

            Progress = -1;
        }
    }
}
