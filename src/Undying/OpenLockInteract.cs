/*
 * Offers the unlock interaction for locks and carries it out as a queued player command.
 * CheckInteract filters the target and caches it in _lockCache. OnInteract, IsHold, the
 * item-provider members and InteractEffectSend all read that cache afterwards, so CheckInteract
 * must run for a target before the others act on it. OnInteract checks buffs, HP and tools, then
 * wraps OpenLockAsync in a lazy command task. That task reserves the tool, plays a timeline chosen
 * by the lock's animation type and copies the timeline position into Progress each frame; unless
 * cancelled or aborted, it then spends HP or items and unlocks the lock.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using Cysharp.Threading.Tasks.Linq;
using UnityAtoms.BaseAtoms;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using Undying.Actor;
using Undying.GameCharacter;
using Undying.GameCharacter.Buff;
using Undying.GameCharacter.Player;
using Undying.Interaction;
using Undying.Inventory;
using Undying.Item;
using Undying.Service;

namespace Undying
{
    /// <summary>
    /// Besides the option itself, exposes unlock progress, the tool the lock needs with the
    /// player's current stock of it, and a hook for effects fired from the animation.
    /// </summary>
    public class OpenLockInteract : InteractOptionProvider, IProgressSource, IInteractItemProvider, IInteractEffectSender
    {
        [SerializeField] private TimelineAnimationPlayerV2 animationPlayer;
        [SerializeField] private PlayableDirector crowbarUnlockDirector;
        [SerializeField] private PlayableDirector lockPickUnlockDirector;
        [SerializeField] private PlayableDirector bridgeUnlockDirector;
        [SerializeField] private FloatConstant freehandOperationCostHp;
        [SerializeField] private PlayableDirector freeHandUnlockDirector;
        /// <summary>
        /// -1 means no unlock is running. OpenLockAsync sets 0 when the animation starts, writes
        /// the scaled timeline position while it plays and puts -1 back when it ends.
        /// </summary>
        private float progress = -1f;
        private IMainPlayer mainPlayerCache;
        private ILock _lockCache;
        private IProgressReader readerCache;
        private InteractTipGenerator _tipGenerator;
        private string _groupFirstItem;
        /// <summary>
        /// Three slots matching NeedItemId, NeedItemId2 and NeedItemId3, filled by SetHaveItemCount
        /// and handed out through HaveCount.
        /// </summary>
        private int[] itemHaveCount = new int[3];

        /// <summary>
        /// Looks up the interaction data for the cached lock, so it only means something after
        /// CheckInteract has set _lockCache. It decides both the tip text and whether the unlock
        /// follows the caller's cancellation.
        /// </summary>
        public override bool IsHold { get { return SingletonData.InteractDatabase.GetData(_lockCache.InteractId).Progresstype == "hold"; } }
        /// <summary>
        /// Tip text built by the generator from the member type, hold flag and term that
        /// CheckInteract writes into it.
        /// </summary>
        public override string Description => _tipGenerator.Result;

        public float Progress
        {
            get => progress;
            // Every write goes to the player's work progress and, when the lock reads progress, to
            // the lock too, so both follow the unlock. mainPlayerCache must already be set, which
            // OpenLockAsync does before its first write.
            private set
            {
                progress = value;
                (mainPlayerCache as IWorker).WorkProgress = progress;
                if (readerCache != null)
                    readerCache._Progress = progress;
            }
        }

        public bool IsFix
        {
            get => _lockCache.IsFix;
        }

        private void Start()
        {
            // CheckInteract writes into this generator, so it relies on Start having run first.
            _tipGenerator = new InteractTipGenerator();
        }

        public override string GetButtonString(IInteractTarget interactTarget)
        {
            // A lock picks its button from its interaction ID; any other target falls back to the
            // first action.
            if (interactTarget is ILock lockBehaviour)
                return InteractService.GetMainPlayerInteractButton(lockBehaviour.InteractId);
            return InteractOptionButtonString.FirstAction.ToString();
        }

        public override bool CheckInteract(IInteractTarget interactTarget)
        {
            // Search points also cast to a lock but are left out here, so only other lock targets
            // continue.
            if (interactTarget.TryCast<ILock>(out var lockBehaviour) && !(interactTarget is SearchPointBehaviour))
            {
                // An Anling main player cannot work a two-person lock, and password boxes are not
                // opened by this option.
                if ((CharacterService.GetMainPlayer() is IAnling) && (lockBehaviour is TwoPersonLockBehaviour))
                {
                    return false;
                }
                else if (interactTarget is PasswordBoxBehaviour)
                {
                    return false;
                }

                // While the unlock timeline is still playing the option is hidden, so a second
                // unlock cannot start over the first.
                if (animationPlayer.Director != null && animationPlayer.Director.state == PlayState.Playing)
                {
                    return false;
                }

                // Locks that are already open, or are being opened, are not offered.
                if (lockBehaviour.Unlocked)
                {
                    return false;
                }

                if (lockBehaviour.Unlocking)
                {
                    return false;
                }

                // The group's first item is looked up only when the target changes, so repeated
                // checks against the same lock skip that query.
                if (_lockCache != lockBehaviour)
                {
                    _lockCache = lockBehaviour;
                    if (_lockCache.NeedItemIsGroup)
                        _groupFirstItem = ItemService.GetGroupFirstItem(_lockCache.UnlockNeedItemIdOrGroupId);
                }

                // Tip fields and item counts are refreshed on every check, so the shown text and
                // stock follow changes in the player or inventory.
                _tipGenerator.MemberType = CharacterService.GetMainPlayer().GetMemberType();
                _tipGenerator.IsHold = IsHold;
                _tipGenerator.Term = InteractService.GetInteractDescriptionTerm(_lockCache.InteractId);

                SetHaveItemCount();
                return true;
            }

            return false;
        }

        public override void OnInteract(IInteractTarget interactTarget, CancellationTokenSource tokenSource)
        {
            // Acts on the lock cached by the last CheckInteract rather than on the passed target.
            OnOpenLockConfirmed(_lockCache, tokenSource);
        }

        private void OnOpenLockConfirmed(ILock lockBehaviour, CancellationTokenSource tokenSource)
        {
            var mainPlayer = CharacterService.GetMainPlayer();
            // Buff 檢查
            if (mainPlayer is IMainPlayerAnling)
            {
                // An Anling carrying the CantOpenLock buff is refused only for interaction IDs in
                // the open-lock list; other lock interactions still go ahead.
                var buff = mainPlayer.GetBuff("CantOpenLock");
                if (buff != null && InteractService.OpenLockInteractIds.Contains(lockBehaviour.InteractId))
                {
                    UIService.ShowBanBehaviorInform(buff.BuffSource, AnlingService.GetBuffSourceLevel(buff));
                    return;
                }
            }

            // A Cody main player needs the unlock skill; the service shows its own tip when the
            // skill is missing.
            if (mainPlayer is ICody && !CodyService.CheckSkillUnlockedOrShowTip(CodyService.UnlockSkillLimit))
                return;

            var toolBuff = mainPlayer.GetBuff("CantUseTool");
            // Free hand means the player has the CantUseTool buff and the lock has no
            // CantFreeHandOpenTag. The unlock then costs HP instead of a tool, and the item checks
            // below are skipped.
            bool freeHand = toolBuff != null && !(lockBehaviour.GameObject.TryGetComponent<CantFreeHandOpenTag>(out var component));
            string cantUseToolSymptomId = String.Empty;
            SymptomLevelType level = SymptomLevelType.A;
            //銬爪爪
            if (freeHand)
            {
                cantUseToolSymptomId = toolBuff.BuffSource;
                level = AnlingService.GetBuffSourceLevel(toolBuff);
                // HP must stay above the cost: with a cost of 10, HP 10 is refused and HP 11 goes
                // ahead.
                if (mainPlayer.GetAttributeValue("Hp") <= freehandOperationCostHp.Value)
                {
                    AnlingService.ShowBanBehaviourInform(cantUseToolSymptomId, level);
                    return;
                }
            }
            // 檢查物品
            if (!freeHand)
            {
                AimableAttackTarget crowbarPoint = null;
                // Only a concrete lock component is searched for a crowbar point among its
                // children; the result decides which missing-tool bubble is shown below.
                if (lockBehaviour is Actor.Lock lockCache)
                {
                    crowbarPoint = lockCache.transform.GetComponentInChildren<AimableAttackTarget>();
                }

                if (lockBehaviour.WillCostItemCount)
                {
                    bool haveItemCount = true;

                    // Group locks count every item in the group, other locks count the single item
                    // ID. For example, a cost of 2 with 1 in stock shows the bubble with "2" and
                    // the item name, and stops.
                    int itemCount = lockBehaviour.NeedItemIsGroup
                        ? InventoryService.GetCommonInventoryItemCountWithGroupId(lockBehaviour.UnlockNeedItemIdOrGroupId)
                        : InventoryService.GetInventoryItemCount(lockBehaviour.UnlockNeedItemIdOrGroupId);
                    if (itemCount < lockBehaviour.UnlockCostItemCount)
                    {
                        haveItemCount = false;
                    }

                    if (!haveItemCount)
                    {
                        string numCount = lockBehaviour.UnlockCostItemCount.ToString();
                        string itemName = ItemService.GetItemName(lockBehaviour.UnlockNeedItemIdOrGroupId);
                        DialogueService.ShowNeedItemBubble(mainPlayer.GetMemberType(), new[] { numCount, itemName });
                        return;
                    }
                }

                if (lockBehaviour.WillCostItemEndurance)
                {
                    bool haveEnoughEnduranceItem = false;

                    // Cheat mode skips the tool search entirely. The found reference is not kept,
                    // because OpenLockAsync searches again when it runs.
                    if (GameSetting.CheatMode)
                    {
                        haveEnoughEnduranceItem = true;
                    }
                    else
                    {
                        ItemReference itemRef;
                        if (lockBehaviour.NeedItemIsGroup)
                        {
                            haveEnoughEnduranceItem = mainPlayer.FindToolWithGroupId(lockBehaviour.UnlockNeedItemIdOrGroupId,
                                lockBehaviour.UnlockCostItemEndurance, out itemRef);
                        }
                        else
                        {
                            haveEnoughEnduranceItem = mainPlayer.FindToolWithItemId(lockBehaviour.UnlockNeedItemIdOrGroupId,
                                lockBehaviour.UnlockCostItemEndurance, out itemRef);
                        }
                    }

                    if (!haveEnoughEnduranceItem)
                    {
                        // Without a crowbar point the bubble asks for one of the needed item; with
                        // one it asks for a crowbar.
                        if (crowbarPoint == null)
                        {
                            string numCount = 1.ToString();
                            string itemName = ItemService.GetItemName(lockBehaviour.UnlockNeedItemIdOrGroupId);
                            DialogueService.ShowNeedItemBubble(mainPlayer.GetMemberType(), new[] { numCount, itemName });
                        }
                        else
                        {
                            DialogueService.ShowNeedCrowbarBubble(mainPlayer.GetMemberType());
                        }

                        return;
                    }
                }
            }

            string interactId = lockBehaviour.InteractId;
            // A hold interaction is cancelled by the caller's token, for example on release. Any
            // other kind gets a fresh token that is never cancelled, so the release does not cancel
            // it; only an abort of its command does.
            var token = IsHold
                ? tokenSource.Token
                : new CancellationTokenSource().Token;

            // Fix locks become a repair command that can take an assistant at the lock's Cody
            // anchor; other locks become an interruptible general command.
            GeneralCommand command = !IsFix
                ? new LearnableInterruptableGeneralCommand(mainPlayer, lockBehaviour.GameObject)
                : new RepairCommand(mainPlayer, lockBehaviour.GameObject)
                {
                    AssistAnchor = (lockBehaviour.CodyAnchor.position, lockBehaviour.CodyAnchor.forward),
                    Assistable = lockBehaviour.IsFix
                };
            command.CommandType = interactId;

            // The unlock routine is wrapped lazily, so it starts only when the player runs the
            // command, not when it is pushed. freeHand and the symptom values found above are
            // captured for it.
            command.LazyTask = UniTask.Lazy(() =>
                OpenLockAsync(command, mainPlayer, lockBehaviour, token, freeHand, cantUseToolSymptomId, level));
            // The command keeps the caller's source even when a fresh token was chosen above;
            // OpenLockAsync plays the animation with this source's token.
            command.CancelTokenSource = tokenSource;

            // If the player cannot take the command, it is dropped and nothing starts.
            if (mainPlayer.CheckCanPushCommand(command))
            {
                mainPlayer.PushCommand(command);
            }
        }

        private async UniTask OpenLockAsync(GeneralCommand command, IMainPlayer mainPlayer, ILock lockBehaviour, CancellationToken token, bool freeHand, string symptomId, SymptomLevelType level)
        {
            // Unity's object check: with no animation player assigned, the routine does nothing
            // and the lock stays as it was.
            if (animationPlayer)
            {
                // These caches feed the Progress setter and the item-provider members while the
                // unlock runs.
                mainPlayerCache = mainPlayer;
                _lockCache = lockBehaviour;
                readerCache = _lockCache as IProgressReader;
                var useItems = Array.Empty<ItemInfo>();
                ItemReference itemRef = ItemReference.Null;

                // The tool is searched again here because the inventory can change between
                // confirmation and run, and locking the found reference holds it for this unlock.
                // If nothing is found, or no endurance is spent, itemRef keeps ItemReference.Null.
                if (!freeHand && lockBehaviour.WillCostItemEndurance)
                {
                    if (lockBehaviour.NeedItemIsGroup)
                    {
                        if (mainPlayer.FindToolWithGroupId(lockBehaviour.UnlockNeedItemIdOrGroupId,
                            lockBehaviour.UnlockCostItemEndurance, out itemRef))
                        {
                            itemRef.Lock();
                        }
                    }
                    else
                    {
                        if (mainPlayer.FindToolWithItemId(lockBehaviour.UnlockNeedItemIdOrGroupId,
                            lockBehaviour.UnlockCostItemEndurance, out itemRef))
                        {
                            itemRef.Lock();
                        }
                    }
                }

                // PlayerJoin here pairs with PlayerExit at the end, which runs on both the
                // cancelled and the completed path.
                lockBehaviour.PlayerJoin(mainPlayer as IWorker);

                // Anchor and director are set before Play, so the timeline starts from the lock's
                // Anling anchor with the right clip.
                animationPlayer.SetAnchor(lockBehaviour.AnlingAnchor);
                SetAnimation(lockBehaviour, freeHand);

                //Refule_Forklift 的工具高度與手同高，其他高度最高，動畫需切換
                var tracks = (animationPlayer.Director.playableAsset as TimelineAsset).GetOutputTracks() as TrackAsset[];
                // The mute flags are set on the timeline asset and stay there, so both branches
                // set both tracks instead of changing them only for the forklift.
                if (lockBehaviour.InteractId == "InteractData_Refule_Forklift")
                {
                    for (int i = 0; i < tracks.Length; i++)
                    {
                        if (tracks[i].name == "LockpickUnlock")
                            tracks[i].muted = true;

                        if (tracks[i].name == "AddFuel")
                            tracks[i].muted = false;
                    }
                }
                else
                {
                    for (int i = 0; i < tracks.Length; i++)
                    {
                        if (tracks[i].name == "LockpickUnlock")
                            tracks[i].muted = false;

                        if (tracks[i].name == "AddFuel")
                            tracks[i].muted = true;
                    }
                }

                // The animation follows the command's cancel source, which is the caller's source
                // set when the command was built.
                animationPlayer.Play(command.CancelTokenSource.Token, mainPlayer);

                float speedScale = 1f;
                // A Cody replaces, rather than multiplies, the player's action speed rate: fix
                // locks use the build scale and other locks the storage unlock scale.
                speedScale = mainPlayer.GetActionSpeedRate();
                if (mainPlayer is ICody)
                {
                    speedScale = _lockCache.IsFix ? CodyService.BuildSpeedScale : CodyService.OpenStorageSpotUnlockSpeedScale;
                }

                animationPlayer.SetSpeed(speedScale);

                Progress = 0f;
                // Polls once per yielded frame. Only a hold interaction leaves the loop early on
                // cancellation; other kinds stay in the loop until the animation stops playing.
                while (animationPlayer.Playing)
                {
                    // GetAnimationProgress reaches 1 at 90% of the clip, so the shown progress
                    // completes before the animation ends.
                    Progress = GetAnimationProgress();
                    if (IsHold && token.IsCancellationRequested)
                        break;
                    await Task.Yield();
                }

                // -1 hides the progress again before the result is applied.
                Progress = -1;
                animationPlayer.Stop();
                // A cancelled operation, or an aborted command (the caller's token source is also
                // cancelled on the button's release, so it alone does not tell), releases the
                // reserved tool and spends no HP or items.
                if (token.IsCancellationRequested || command.Aborted)
                {
                    if (!freeHand && lockBehaviour.WillCostItemEndurance)
                    {
                        itemRef.Unlock();
                    }
                }
                else
                {
                    // Free-hand unlocks pass the negated HP cost with the Subtract change type and
                    // show the symptom's HP inform.
                    if (freeHand)
                    {
                        var cost = -freehandOperationCostHp.Value;
                        mainPlayer.AddAttributeValue("Hp", cost, AttributeChangeType.Subtract);
                        AnlingService.ShowReduceHpInform(symptomId, level, freehandOperationCostHp.Value);
                    }
                    else
                    {
                        if (lockBehaviour.WillCostItemCount)
                        {
                            // A Cody may skip the item cost, but only on locks without
                            // CantFreeHandOpenTag that are not fix locks, and only with a roll
                            // below OpenLockNotCostItemPossibility. This roll and the endurance
                            // roll below are drawn separately, so a Cody can save one cost and
                            // still pay the other.
                            if (mainPlayer is ICody && !lockBehaviour.GameObject.TryGetComponent<CantFreeHandOpenTag>(out var c)
                                && UnityEngine.Random.Range(0f, 1f) < CodyService.OpenLockNotCostItemPossibility
                                && !lockBehaviour.IsFix)
                            {
                                //不消耗蝸牛
                            }
                            else
                            {
                                // Group locks take the count from items in the group, and
                                // single-item locks take it from that ID. The taken items are then
                                // shown at the lock's position.
                                if (lockBehaviour.NeedItemIsGroup)
                                {
                                    useItems = InventoryService.ProvideInventoryGroupItem(lockBehaviour.UnlockNeedItemIdOrGroupId,
                                        lockBehaviour.UnlockCostItemCount);
                                }
                                else
                                {
                                    InventoryService.TryProvideInventoryItem(lockBehaviour.UnlockNeedItemIdOrGroupId,
                                        lockBehaviour.UnlockCostItemCount, null, out var item);
                                    useItems = new[] { item };
                                }

                                UIService.ShowConsumeItems(useItems, lockBehaviour.GameObject.transform.position);
                            }
                        }

                        if (lockBehaviour.WillCostItemEndurance)
                        {
                            if (mainPlayer is ICody && !lockBehaviour.GameObject.TryGetComponent<CantFreeHandOpenTag>(out var c)
                                && UnityEngine.Random.Range(0f, 1f) < CodyService.OpenLockNotCostItemPossibility
                                && !lockBehaviour.IsFix)
                            {
                                // A saved endurance cost still releases the tool reserved at the
                                // start.
                                itemRef.Unlock();
                            }
                            else if (lockBehaviour.WillCostItemEndurance)
                            {
                                // The reserved tool loses the lock's endurance cost and is then
                                // released.
                                itemRef.ChangeEndurance(-lockBehaviour.UnlockCostItemEndurance);
                                itemRef.Unlock();
                            }
                        }
                    }

                    // Unlock runs only on the completed path, after the costs are settled.
                    lockBehaviour.Unlock();

                    //銬爪代入增加機率獲得發條一個
                    if (mainPlayer is ICody && !lockBehaviour.IsFix && UnityEngine.Random.Range(0f, 1f) < CodyService.OpenLockGetGearPossibility)
                    {
                        // A Cody may gain one gear on a non-fix lock. It goes to the team
                        // inventory, or is dropped around this provider's position when the
                        // inventory does not take it.
                        ItemInfo itemInfo = ItemService.CreateItemInfo("Item_Material_Gear_T01", 1);
                        if (!InventoryService.TryReceiveTeamItem(itemInfo))
                        {
                            ItemService.DropItemAtCircleRandom(itemInfo, transform.position);
                        }
                    }

                    var assistCommand = command as IAssistableCommand;
                    // The event is raised as "Both" when the command is assistable and a partner
                    // joined; otherwise it uses the player's member type.
                    bool withAssist = assistCommand != null && assistCommand.PartnerJoined;
                    EventService.TriggerInteract(InteractService.GetOpenLockInteractId(lockBehaviour), withAssist ? "Both" : mainPlayer.GetMemberType().ToString());

                    if (mainPlayer is Undying.GameCharacter.ICody)
                    {
                        EventService.TriggerCodyOpenLockEvent();
                    }

                    if (lockBehaviour.LockedContent != null)
                    {
                        // If the unlocked content holds a storage spot, the spot is opened when it
                        // still needs opening and its dialog is shown at once.
                        var openLockEvent = lockBehaviour.LockedContent.GetComponentInChildren<StorageSpotBehaviour>();
                        if (openLockEvent != null)
                        {
                            if (openLockEvent.NeedOpen && !openLockEvent.Opened)
                                openLockEvent.Open();
                            openLockEvent.OpenDialog();
                        }
                    }
                }

                // Runs on both outcomes, so the lock releases the player it gained from PlayerJoin
                // whether or not the unlock completed.
                lockBehaviour.PlayerExit(mainPlayer as IWorker);
            }
        }

        /// <summary>
        /// Free hand overrides the lock's animation type. An animation type not listed keeps
        /// whatever director the player already had.
        /// </summary>
        private void SetAnimation(ILock lockBehaviour, bool freeHand)
        {
            if (freeHand)
            {
                animationPlayer.SetDirector(freeHandUnlockDirector);
                return;
            }

            switch (lockBehaviour.AnimationType)
            {
                case UnlockAnimationType.Crowbar:
                    animationPlayer.SetDirector(crowbarUnlockDirector);
                    break;
                case UnlockAnimationType.LockPick:
                    animationPlayer.SetDirector(lockPickUnlockDirector);
                    break;
                case UnlockAnimationType.Bridge:
                    animationPlayer.SetDirector(bridgeUnlockDirector);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// If no progress was made, the command is cancelled at once. Otherwise Progress becomes
        /// -3, the timeline jumps to half a second before its end, and the method waits until the
        /// player's progress reaches 0.98 before cancelling, so the closing part of the clip still
        /// plays.
        /// </summary>
        private async Task HoldCancel()
        {
            if (Progress == 0f)
            {
                mainPlayerCache.CancelCurrentCommand();
                return;
            }

            Progress = -3f;
            animationPlayer.Director.time = animationPlayer.Director.duration - 0.5;
            while (animationPlayer.GetProgress() < 0.98f)
            {
                await Task.Yield();
            }

            mainPlayerCache.CancelCurrentCommand();
        }

        /// <summary>
        /// Scales by 90% of the duration: on a 10 s clip, 9 s gives 1.0 and the last frame about
        /// 1.11.
        /// </summary>
        private float GetAnimationProgress()
        {
            return (float)(animationPlayer.Director.time / (animationPlayer.Director.duration * 0.90f));
        }

        #region IInteractItemProvider implement

        /// <summary>
        /// Group locks count as a crowbar. Single-item locks map by their item ID to lockpick or
        /// crowbar, and anything else, including no cached lock, gives None.
        /// </summary>
        public InteractItemProvideType Type
        {
            get
            {
                if (_lockCache != null)
                {
                    if (_lockCache.NeedItemIsGroup)
                        return InteractItemProvideType.SpecificCrowbar;
                    else if (_lockCache.UnlockNeedItemIdOrGroupId == "Item_Tools_Lockpick_T01")
                        return InteractItemProvideType.SpecificLockpick;
                    else if (_lockCache.UnlockNeedItemIdOrGroupId == "Item_Weapon_Melee_Crowbar_T01")
                        return InteractItemProvideType.SpecificCrowbar;
                }

                return InteractItemProvideType.None;
            }
        }

        /// <summary>
        /// These members read the lock cached by CheckInteract and expect it to be set; only
        /// NeedItemId returns null when nothing is cached.
        /// </summary>
        public bool IsGroup => _lockCache.NeedItemIsGroup;

        public string NeedItemId => _lockCache?.UnlockNeedItemIdOrGroupId;

        /// <summary>
        /// A cost of 0 or below is reported as 1, matching the single tool asked for in the
        /// endurance bubble.
        /// </summary>
        public int NeedCount => _lockCache.UnlockCostItemCount > 0 ? _lockCache.UnlockCostItemCount : 1;

        /// <summary>
        /// Zero when the lock spends no endurance.
        /// </summary>
        public float EnduranceCost => _lockCache.WillCostItemEndurance ? _lockCache.UnlockCostItemEndurance : 0f;

        /// <summary>
        /// Only one required item is provided; the second and third slots stay empty.
        /// </summary>
        public string NeedItemId2 => null;

        public int NeedCount2 => 0;

        public string NeedItemId3 => null;

        public int NeedCount3 => 0;

        public bool UseHomeResource => false;

        public bool Active => true;

        public int[] HaveCount => itemHaveCount;

        /// <summary>
        /// Fills one slot per index and stops after the first index whose item ID is null or empty.
        /// With NeedItemId2 fixed to null, slots 0 and 1 are written and the loop ends after index
        /// 1; an empty NeedItemId ends it after index 0. Every slot follows the first item's group
        /// flag: group IDs use the group count with the given storage levels, single IDs the item
        /// count with its flag set.
        /// </summary>
        public void SetHaveItemCount(string[] storageLevels = null)
        {
            bool readItemData = true;

            for (int i = 0; readItemData; i++)
            {
                string itemId = null;
                switch (i)
                {
                    case 0:
                        itemId = NeedItemId;
                        if (IsGroup)
                        {
                            itemHaveCount[0] = InventoryService.GetInventoryItemCountWithGroupIdConsiderEndurance(itemId, storageLevels);
                        }
                        else
                        {
                            itemHaveCount[0] = InventoryService.GetInventoryItemCount(itemId, true);
                        }
                        break;
                    case 1:
                        itemId = NeedItemId2;
                        if (IsGroup)
                        {
                            itemHaveCount[1] = InventoryService.GetInventoryItemCountWithGroupIdConsiderEndurance(itemId, storageLevels);
                        }
                        else
                        {
                            itemHaveCount[1] = InventoryService.GetInventoryItemCount(itemId, true);
                        }
                        break;
                    case 2:
                        itemId = NeedItemId3;
                        if (IsGroup)
                        {
                            itemHaveCount[2] = InventoryService.GetInventoryItemCountWithGroupIdConsiderEndurance(itemId, storageLevels);
                        }
                        else
                        {
                            itemHaveCount[2] = InventoryService.GetInventoryItemCount(itemId, true);
                        }
                        break;
                }

                if (string.IsNullOrEmpty(itemId))
                    readItemData = false;
            }
        }

        #endregion

        #region IInteractEffectSender implement

        /// <summary>
        /// Forwards the effect type, cast to the enum, to the cached lock if it receives effects,
        /// and starts its opening animation if it has one; a lock with neither is left untouched.
        /// </summary>
        public void InteractEffectSend(int type)
        {
            (_lockCache as IInteractEffectReceiver)?.InteractEffectReceive((InteractEffectType)type);

            (_lockCache as IOpeningPerformance)?.PlayOpeningAnimation();
        }

        #endregion
    }
}
