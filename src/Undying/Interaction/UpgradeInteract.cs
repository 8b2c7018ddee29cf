/*
 * Offers upgrades on interact targets that implement IUpgradable and runs the upgrade as a player
 * command. CheckInteract rejects craft, disassemble and storage targets and maxed-out ones, caches
 * the target and fills the tip text; GetButtonString and Description read that cache. OnInteract
 * opens the upgrade panel with a material list, and MainPlayerUpgrade wraps MainPlayerUpgradeAsync
 * in a RepairCommand. That async run takes materials through an UpgradeContext and plays a
 * one-shot or looping animation while pushing progress to the target or the inventory icon. Then
 * it either returns the materials on cancel or applies the upgrade and raises events.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using Sirenix.OdinInspector;
using Undying.GameCharacter;
using Undying.Inventory;
using Undying.UI;
using UnityEngine;
using UnityEngine.Serialization;

namespace Undying.Interaction
{
    public class UpgradeInteract : InteractOptionProvider, IProgressSource
    {
        [SerializeField]
        private TimelineAnimationPlayerV2 upgradeAnimationPlayer;
        [SerializeField]
        private TimelineAnimationPlayerV2 upgradeLoopAnimationPlayer;
        [SerializeField]
        private InteractTargetIcon interactTargetIcon;

        /// <summary>
        /// Only assigned by a successful CheckInteract and read by GetButtonString and
        /// OnInteract-free helpers; a later failed check does not clear it.
        /// </summary>
        private IUpgradable _upgradeTargetCache;
        private InteractTipGenerator _tipGenerator;
        private string _interactIdCache;
        /// <summary>
        /// Exists only during one MainPlayerUpgradeAsync run: created at its start and set to null
        /// at its end.
        /// </summary>
        private UpgradeContext _upgradeContext;
        
        public override string Description => _tipGenerator.Result;
        private string InteractId => _interactIdCache;

        public float Progress { get; private set; }

        private void Start()
        {
            // -1 is the idle progress value, and Progress is not written anywhere else in this
            // class.
            Progress = -1f;
            interactTargetIcon.Enable = false;
            _tipGenerator = new InteractTipGenerator();
        }

        public override string GetButtonString(IInteractTarget interactTarget) {
            // The car engine gets a fixed button name; other targets look theirs up by the id
            // cached in CheckInteract, so this depends on a prior successful check.
            if (_upgradeTargetCache is CarEngineBehaviour) { return "SecondAction"; }
            return InteractService.GetMainPlayerInteractButton(InteractId);
        }

        public override bool CheckInteract(IInteractTarget interactTarget) {
            if (interactTarget is IUpgradable upgradable) {
                if (upgradable is Actor.ICraftPlatform) { return false; }
                // 拆解設備
                if (upgradable is Actor.IDisassemblePlatform) { return false; }
                // 倉庫
                if (upgradable is Actor.IStorageBox) { return false; }
                // Targets at or above their max level are rejected before the cache is touched, so
                // a failed check leaves the previous target cached.
                if (upgradable.GetCurrentLevel() >= upgradable.GetMaxLevel()) { return false; }
                
                _upgradeTargetCache = upgradable;
                
                if (_upgradeTargetCache is Actor.IDisassemblePlatform disassemblePlatform) {
                    _interactIdCache = disassemblePlatform.GetCurrentLevel() == 0 
                        ? "InteractData_Repair_Plat_Disassemble" 
                        : "InteractData_Upgrade_Plat_Disassemble";
                }
                else {
                    _interactIdCache = InteractService.GetUpgradeInteractId(upgradable);
                }

                _tipGenerator.MemberType = Service.CharacterService.GetMainPlayer().GetMemberType();
                // Each target chooses whether its tip term comes from the interact id or from its
                // own name term.
                _tipGenerator.Term =
                    _upgradeTargetCache.GetUpgradeInteractNameTermByInteractId
                        ? InteractService.GetInteractDescriptionTerm(InteractId)
                        : _upgradeTargetCache.UpgradeInteractNameTerm;
                return true;
            }

            return false;
        }
        
        public override async void OnInteract(IInteractTarget interactTarget, CancellationTokenSource tokenSource) {
            if (interactTarget is IUpgradable upgradable) {
                // Yields once, so the panel opens on a later continuation rather than inside the
                // interact call.
                await Task.Yield();
                
                if (upgradable is CarEngineBehaviour) {
                    // For the car, owned counts are read only from storage tied to the current
                    // level id; the platform branch below asks for the overall count.
                    var list = upgradable.GetUpgradeMaterials()
                        .Select(x => new ConsumeItemData(x.itemId, Service.InventoryService.GetInventoryItemCount(x.itemId, new string[] { Service.LevelService.GetCurrentLevelId() }), x.count))
                        .ToArray();
                    StringBuilder title = new StringBuilder();
                    title.Append(Language.GetTheTranslation("garage_car"));
                    // The level shown is two above the current car level, e.g. current level 1
                    // gives "Lv.3".
                    title.Append(string.Format("Lv.{0}", Undying.PlayerCarService.GetCurrentLevel() + 2));
                    
                    // Time and power cost are fixed at 10 and 0 in both branches.
                    var packet = new UpgradeInfoPack
                    {
                        _upgradeType = CommonUpgradableType.PlayerCar,
                        _disable = false,
                        _title = title.ToString(),
                        _subTitle = string.Format(Language.GetTheTranslation("garage_car_des"), 3),
                        _list = list.ToArray(),
                        _costTime = 10f,
                        _costPwr = 0f
                    };

                    GameUI.Instance.Dialog.Show("Dialog_UpgradePanel").SendData(PlatformUpgradeType.UpgradeLvlUpPlatform, upgradable, "garage_car_mainTitle", null, null, null, packet);
                }
                else {
                    var list = upgradable.GetUpgradeMaterials()
                        .Select(x => new ConsumeItemData(x.itemId, Service.InventoryService.GetInventoryItemCount(x.itemId), x.count))
                        .ToList();
                    
                    var (title, subTitle) = upgradable.GetUpgradeInfoText();
                    var packet = new UpgradeInfoPack
                    {
                        _upgradeType = CommonUpgradableType.Platform,
                        _disable = false,
                        _title = title,
                        _subTitle = subTitle,
                        _list = list.ToArray(),
                        _costTime = 10f,
                        _costPwr = 0f
                    };
                    
                    GameUI.Instance.Dialog.Show("Dialog_UpgradePanel").SendData(PlatformUpgradeType.UpgradeLvlUpPlatform, upgradable, upgradable.UpgradeWindowTitleTerm, null, null, null, packet);
                }
            }
        }

        public bool MainPlayerUpgrade(IMainPlayer mainPlayer, IUpgradable upgradable) {
            // The command type is the target's upgrade interact id, which is looked up again
            // inside MainPlayerUpgradeAsync for the final event.
            var commandName = InteractService.GetUpgradeInteractId(upgradable);
            
            var tokenSource = new CancellationTokenSource();
            
            RepairCommand command = new RepairCommand(mainPlayer, upgradable.Entity) {
                CommandType = commandName
            };
            // UniTask.Lazy defers MainPlayerUpgradeAsync until the command's task is first
            // awaited, so nothing is taken from the inventory when the command is pushed.
            command.LazyTask = UniTask.Lazy(() => MainPlayerUpgradeAsync(command, mainPlayer, upgradable, tokenSource.Token));
            command.CancelTokenSource = tokenSource;
            // The anchor position and facing are handed to the command as one pair.
            command.AssistAnchor = new ValueTuple<Vector3, Vector3>(upgradable.Anchor.position, upgradable.Anchor.forward);
            if (mainPlayer.CheckCanPushCommand(command)) {
                if (upgradable is CommonInventory) {
                    // Flag set just before the command is pushed and cleared only at the end of
                    // MainPlayerUpgradeAsync, so it stays set if a pushed command never runs.
                    Service.InventoryService.CommonInventory.isUpgrading = true;
                }
                mainPlayer.PushCommand(command);
            }
            
            // Returns true whether or not the player accepted the command.
            return true;
        }
        
        private async UniTask MainPlayerUpgradeAsync(RepairCommand repairCommand, IMainPlayer mainPlayer, IUpgradable upgradable, CancellationToken token) {
            _upgradeContext = new UpgradeContext(upgradable, mainPlayer);
            if (upgradable is IInteractTarget interactTarget) { InteractSystem.Instance.SetFocus(interactTarget); }
            var interactString = InteractService.GetUpgradeInteractId(upgradable);
            // Materials are taken up front, so the cancel path below hands them back through the
            // same context.
            _upgradeContext.ProvideMaterials();
            upgradeAnimationPlayer.SetAnchor(upgradable.Anchor);
            upgradeLoopAnimationPlayer.SetAnchor(upgradable.Anchor);

            // Progress goes to the storage icon for the common inventory, or to the target itself
            // when it implements IProgressReader; otherwise nothing receives it.
            Icon3D inventoryReader = null;
            IProgressReader reader = null;
            if (upgradable is Undying.Inventory.CommonInventory) {
                interactTargetIcon.Enable = true;
                inventoryReader = interactTargetIcon.GetIcon3D();
                inventoryReader.isUpgradeIcon = true;
                inventoryReader.DefalutSpriteEnable = false;
            } else {
                reader = upgradable as IProgressReader;
            }
            
            upgradable.PlayUpgradeSound(true, mainPlayer.GetTransform().position, 1);
            // The context chooses between a timed loop driven by its CostTime and a one-shot
            // animation whose own length drives progress.
            if (_upgradeContext.IsLoop) {
                int costTime = _upgradeContext.CostTime;
                await PlayLoopAnimation(mainPlayer, costTime, progress => {
                    if (reader is not null) { reader._Progress = progress; }
                    if (inventoryReader != null) { inventoryReader.Progress = progress; }
                }, token);
            }
            else {
                await PlayAnimation(mainPlayer, progress => {
                    if (reader is not null) { reader._Progress = progress; }
                    if (inventoryReader != null) { inventoryReader.Progress = progress; }
                }, token);
            }
            
            // Progress displays are reset to -1 on both outcomes before branching.
            if (interactTargetIcon != null) { interactTargetIcon.Enable = false; }
            if (reader is not null) { reader._Progress = -1; }
            if (inventoryReader != null) { inventoryReader.Progress = -1; }
            
            // The token is checked after the animation, so an animation broken off by cancellation
            // leads to the material return here.
            if (token.IsCancellationRequested) {
                if (interactTargetIcon != null) {
                    interactTargetIcon.Enable = false;
                    interactTargetIcon.GetIcon3D().Progress = -1;
                }
                
                if (reader is not null) { reader._Progress = -1; }
                _upgradeContext.ReturnMaterials();
                InteractSystem.Instance.SetFocus(null);
                upgradable.PlayUpgradeSound(false, mainPlayer.GetTransform().position, 0);
            }
            else {
                _upgradeContext.Upgrade();
                if (upgradable is Undying.Inventory.CommonInventory) {
                    // The bag level is read after Upgrade has run, and one below it is passed to
                    // GetUpgradeInventoryString.
                    Service.EventService.Trigger("UpgradePlateform", Service.InventoryService.GetUpgradeInventoryString(Service.InventoryService.GetBagLevel() - 1).Item1);
                    Service.EventService.Trigger(Service.EventService.Bag_Change);
                }

                if (upgradable is Undying.CarEngineBehaviour) {
                    Service.EventService.Trigger("PlayerCarUpgrade");
                }
                
                Service.EventService.Trigger("Upgrade", mainPlayer.GetMemberType().ToString(), null);
                upgradable.PlayUpgradeSound(true, mainPlayer.GetTransform().position, 0);
                // Reports "Both" when a partner joined the command, otherwise the main player's
                // member type.
                Service.EventService.TriggerInteract(interactString, repairCommand.PartnerJoined ? "Both" : mainPlayer.GetMemberType().ToString());
            }
            
            // Cleared on both outcomes, pairing with the flag set in MainPlayerUpgrade.
            if (upgradable is Undying.Inventory.CommonInventory) {
                Service.InventoryService.CommonInventory.isUpgrading = false;
            }
            
            _upgradeContext = null;
            InteractSystem.Instance.SetFocus(null);
        }
        
        /// <summary>
        /// Polls the one-shot player once per yield until it stops or the token is cancelled,
        /// forwarding its progress; speed is the player's action rate, further scaled by
        /// BuildSpeedScale for Cody.
        /// </summary>
        private async UniTask PlayAnimation(IMainPlayer mainPlayer, Action<float> onProgressUpdate, CancellationToken token) {
            upgradeAnimationPlayer.Play(token, mainPlayer);
            var rate = mainPlayer.GetActionSpeedRate();
            if (mainPlayer is ICody) { rate *= CodyService.BuildSpeedScale; }
            upgradeAnimationPlayer.SetSpeed(rate);
            while (upgradeAnimationPlayer.Playing) {
                if (token.IsCancellationRequested) { break; }
                onProgressUpdate?.Invoke(upgradeAnimationPlayer.GetProgress());
                await Task.Yield();
            }
        }

        private async UniTask PlayLoopAnimation(IMainPlayer mainPlayer, int duration, Action<float> onProgressUpdate, CancellationToken token) {
            // The build speed scale divides the duration for every player type here, e.g. 10 with
            // a scale of 2 gives 5.
            float totalDuration = duration / Undying.GameCharacter.CodyService.BuildSpeedScale;
            float currDuration = totalDuration;
            
            upgradeLoopAnimationPlayer.StartLoop();
            upgradeLoopAnimationPlayer.Play(token, mainPlayer);
            
            float progress = 0;
            do {
                if (token.IsCancellationRequested) { break; }
                // Progress is computed before the tick is subtracted, so one more pass runs after
                // time is used up and reports 1 or more before exiting; e.g. total 5 with ticks of
                // 2 reports 0, 0.4, 0.8, 1.2. A total of 0 gives NaN, which fails the loop test
                // after one pass.
                progress = (totalDuration - currDuration) / totalDuration;
                onProgressUpdate?.Invoke(progress);
                var ticks = await GameTask.GameTimeTicks();
                currDuration -= ticks;
            } while (progress < 1f);
            
            // The loop is stopped and awaited on both outcomes, including after a cancel.
            await upgradeLoopAnimationPlayer.StopLoop(true);
        }
    }
}
