/*
 * GOAP action in which the partner upgrades the Work goal target, accepted either as an
 * IUpgradable or as a GameObject carrying one. PrePerform takes the materials through an
 * UpgradeContext and picks an animator: game-time based for a looping context, timeline based
 * otherwise. Perform copies progress to the target and, for the shared CommonInventory, to a 3D
 * icon until progress reaches 1. PostPerform applies the upgrade and OnFailed returns the
 * materials; both clear the Work goal, the work info, targetCache and _upgradeContext.
 */
using System.Collections.Generic;
using SGoap;
using Undying.Inventory;
using Undying.Interaction;
using Undying.Item;
using Undying.Service;
using Undying.UI;
using UnityEngine;

namespace Undying
{
    public class UpgradeAction : AIBasicAction, IPerformingAction
    {
        [SerializeField] private TimelineAnimationPlayerV2 animationPlayer;
        [SerializeField] private TimelineAnimationPlayerV2 loopAnimationPlayer;
        [SerializeField] private InteractTargetIcon interactTargetIcon;

        /// <summary>
        /// Created in PrePerform and left null when PrePerform fails; PostPerform and OnFailed rely
        /// on it and null it at the end.
        /// </summary>
        private UpgradeContext _upgradeContext;

        private IUpgradeAnimator _upgradeAnimator;

        /// <summary>
        /// Tells the end steps whether the CommonInventory flag and icon need resetting.
        /// </summary>
        private object targetCache;

        /// <summary>
        /// The stand point is the target's Anchor. A target without an Anchor keeps the character
        /// where it is, and a goal that is not upgradable falls back to this action's transform.
        /// </summary>
        public (Vector3, Vector3, float) ActionAnchor
        {
            get
            {
                var workGoal = Agent.GetCurrentGoalTarget();
                
                if (workGoal is IUpgradable upgradable
                    || (workGoal is GameObject go && go.TryGetComponent(out upgradable)))
                {
                    if (upgradable.Anchor == null)
                    {
                        var transform = CharacterService.GetCody().GetTransform();
                        return (transform.position,  transform.forward, 0.5f);
                    }
                    return (upgradable.Anchor.position, upgradable.Anchor.forward, 0.5f);
                }
                
                var selfTransform = this.transform;
                return (selfTransform.position, selfTransform.forward, 0.5f);
            }
        }

        public float MoveSpeed => 3f;
        public bool SetDestinationContinuously => false;

        /// <summary>
        /// Needs an upgradable Work goal and the partner's work info set to Upgrade before the base
        /// check runs.
        /// </summary>
        public override bool IsUsable()
        {
            var workGoal = Agent.GetGoalTarget("Work");
            if (workGoal == null)
            {
                return false;
            }
            
            if (workGoal is IUpgradable || (workGoal is GameObject go && go.TryGetComponent<IUpgradable>(out _)))
            {
                if (CharacterService.GetPartnerPlayer().GetWorkInfo() != "Upgrade")
                    return false;
                
                return base.IsUsable();
            }
            
            return false;
        }

        private void Start()
        {
            // The icon stays hidden until an upgrade of the CommonInventory begins.
            interactTargetIcon.Enable = false;
        }

        public override bool PrePerform()
        {
            var workGoal = Agent.GetCurrentGoalTarget();
            // Proceeds only when the goal is an IUpgradable or a GameObject that carries one.
            if (!(workGoal is IUpgradable workPoint)
                && (workGoal is not GameObject go || !go.TryGetComponent(out workPoint)))
            {
                return false;
            }

            if (workPoint == null)
                return false;

            targetCache = workPoint;
            if (targetCache is CommonInventory)
            {
                // Marks the shared inventory as upgrading and shows its icon at −1, the value used
                // throughout for no progress.
                InventoryService.CommonInventory.isUpgrading = true;
                interactTargetIcon.Enable = true;
                interactTargetIcon.GetIcon3D().Progress = -1f;
            }
            
            var cody = CharacterService.GetCody();
            _upgradeContext = new UpgradeContext(workPoint, cody);
            
            // If the materials cannot be taken, everything set above is undone and _upgradeContext
            // is left null, so OnFailed takes its short path.
            if (!_upgradeContext.ProvideMaterials())
            {
                Debug.LogError("升级消耗材料失败");
                if (targetCache is CommonInventory)
                {
                    InventoryService.CommonInventory.isUpgrading = false;
                    interactTargetIcon.Enable = false;
                }
                targetCache = null;
                _upgradeContext = null;
                return false;
            }
            
            // A looping context measures progress in elapsed game time; otherwise the timeline's
            // own progress is used.
            if (_upgradeContext.IsLoop)
            {
                _upgradeAnimator = new GameTimeBasedUpgradeAnimator(loopAnimationPlayer, cody);
            }
            else
            {
                _upgradeAnimator = new TimelineBasedUpgradeAnimator(animationPlayer, cody);
            }
            
            _upgradeAnimator.Play();
            workPoint.PlayUpgradeSound(true, cody.GetTransform().position, 1);
            return true;
        }

        public override EActionStatus Perform()
        {
            Icon3D _icon = null;
            var progress = _upgradeAnimator.Progress;
            // While the target is the CommonInventory, the icon is fetched and switched to its
            // upgrade look on every tick.
            if (_upgradeContext.Upgradable is CommonInventory)
            {
                _icon = interactTargetIcon.GetIcon3D();
                _icon.isUpgradeIcon = true;
                _icon.DefalutSpriteEnable = false;
            }
            // Below 1, a progress such as 0.4 is pushed to the icon and to an IProgressReader
            // target, and the action keeps running. At 1 or more, both are reset to −1 and the
            // action succeeds.
            if (progress < 1)
            {
                if (_icon != null)
                {
                    _icon.Progress = progress;
                }
                if (_upgradeContext.Upgradable is IProgressReader progressReader)
                {
                    progressReader._Progress = progress;
                }
                return EActionStatus.Running;
            }
            if (_icon != null)
            {
                _icon.Progress = -1f;
            }
            if (_upgradeContext.Upgradable is IProgressReader progressReaderEnd)
            {
                progressReaderEnd._Progress = -1f;
            }
            return EActionStatus.Success;
        }

        public override bool PostPerform()
        {
            // Applies the upgrade first. The context is still needed below for the sound and the
            // interact id, so it is cleared last.
            _upgradeContext.Upgrade();
            var partner = CharacterService.GetPartnerPlayer();
            _upgradeContext.Upgradable.PlayUpgradeSound(true, partner.GetTransform().position, 0);
            _upgradeAnimator.Stop();
            Agent.SetGoalTarget("Work", null);
            partner.SetWorkInfo(null);
            if (_upgradeContext is { Upgradable: IProgressReader progressReader })
            {
                progressReader._Progress = -1f;
            }
            if (targetCache is CommonInventory)
            {
                InventoryService.CommonInventory.isUpgrading = false;
                // The platform event carries the first item of the upgrade inventory string for
                // the bag level minus one, read after Upgrade has run.
                EventService.Trigger("UpgradePlateform", InventoryService.GetUpgradeInventoryString(InventoryService.GetBagLevel() - 1).Item1);
                EventService.Trigger(EventService.Bag_Change);
                if (interactTargetIcon != null)
                {
                    interactTargetIcon.GetIcon3D().Progress = -1f;
                    interactTargetIcon.Enable = false;
                }
            }

            targetCache = null;
            EventService.TriggerInteract(InteractService.GetUpgradeInteractId(_upgradeContext.Upgradable), partner.GetMemberType().ToString());
            _upgradeContext = null;
            return base.PostPerform();
        }
        
        public override void OnFailed()
        {
            var partner = CharacterService.GetPartnerPlayer();
            // A PrePerform that returned false took nothing and undid its own setup; only the work
            // is dropped.
            if (_upgradeContext == null)
            {
                Agent.SetGoalTarget("Work", null);
                partner.SetWorkInfo(null);
                return;
            }
            // Unlike PostPerform, nothing is upgraded: the failure sound plays, progress is reset,
            // and ReturnMaterials gives back what PrePerform took.
            _upgradeContext.Upgradable.PlayUpgradeSound(false, partner.GetTransform().position, 0);
            _upgradeAnimator.Stop();
            if (_upgradeContext.Upgradable is IProgressReader progressReader)
            {
                progressReader._Progress = -1f;
            }
            _upgradeContext.ReturnMaterials();
            Agent.SetGoalTarget("Work", null);
            partner.SetWorkInfo(null);

            if (targetCache is CommonInventory)
            {
                InventoryService.CommonInventory.isUpgrading = false;
                if (interactTargetIcon != null)
                {
                    interactTargetIcon.GetIcon3D().Progress = -1f;
                    interactTargetIcon.Enable = false;
                }
            }
            targetCache = null;
            _upgradeContext = null;
        }
        
        /// <summary>
        /// Checks every material count before taking any, so a shortage takes nothing. Each item is
        /// then taken against the current level id, providedItems is set only when all succeed, and
        /// the taken items are shown at this action's position.
        /// </summary>
        private bool ProvideMaterials(IUpgradable upgradable, out ItemInfo[] providedItems)
        {
            providedItems = null;
            var infos = new List<ItemInfo>();
            
            var materials = upgradable.GetUpgradeMaterials();
            foreach (ItemMaterial material in materials)
            {
                if (InventoryService.GetInventoryItemCount(material.itemId) < material.count)
                {
                    return false;
                }
            }
            
            foreach (ItemMaterial material in materials)
            {
                if (!InventoryService.TryProvideInventoryItem(material.itemId, material.count, new[] { LevelService.GetCurrentLevelId() }, out ItemInfo info))
                {
                    Debug.LogError($"升级消耗物品{material.itemId}失败");
                    return false;
                }
                infos.Add(info);
            }
            
            providedItems = infos.ToArray();
            UIService.ShowConsumeItems(infos.ToArray(), transform.position);
            return true;
        }
    }
}
