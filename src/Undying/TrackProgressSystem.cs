/*
 * Holds the single objective the player is tracking and ends it when a matching gameplay event
 * arrives. The active track is stored on GameWorldBase.Instance.trackingInfo through CurrentTrack,
 * so it belongs to the world rather than to this asset. The public Track methods build a
 * TrackingBase subtype and install it through SetTracking, which raises TrackingChanged and shows
 * a HUD tip; UnTrack clears it after calling OnComplete or OnCancel. The event handlers registered
 * in OnLoad compare each payload with the current track's type and id, and call UnTrack(true) on a
 * match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityAtoms.BaseAtoms;
using Undying.GameCharacter;
using Undying.GameSystem;
using Undying.Item;
using Undying.Service;
using Undying.World;
using UnityEngine;

namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/Systems/TrackProgressSystem")]

    public class TrackProgressSystem : GameSystemBase
    {
        /// <summary>
        /// Assigned in OnLoad, so it stays null until the system loads and then refers to the most
        /// recently loaded instance.
        /// </summary>
        public static TrackProgressSystem Instance;
        
        /// <summary>
        /// The event name is read from this constant's Value both at load and at unload, so that
        /// Value must not change in between.
        /// </summary>
        [SerializeField]
        StringConstant upgradeEvent;
        [SerializeField]
        private CodyService codyService;

        /// <summary>
        /// TrackSkillUnlockConditionImpl is a static slot on the TrackService type, while
        /// CheckIsTrackingSkillImpl is set on this serialized instance.
        /// </summary>
        [SerializeField] private TrackService trackService;

        public bool Started => started;

        private bool isFinished;
        /// <summary>
        /// Reflects the complete flag of the last UnTrack call that actually cleared a track;
        /// calling UnTrack with nothing tracked leaves it unchanged.
        /// </summary>
        public bool IsFinished => isFinished;

        /// <summary>
        /// Static and backed by world state, so every reader sees the same track, and it is null
        /// whenever nothing is tracked.
        /// </summary>
        public static TrackingBase CurrentTrack
        {
            get => GameWorldBase.Instance.trackingInfo;
            private set => GameWorldBase.Instance.trackingInfo = value;
        }

        protected override void OnLoad()
        {
            Instance = this;
            TrackService.TrackSkillUnlockConditionImpl = TrackSkillUnlockCondition;
            trackService.CheckIsTrackingSkillImpl = CheckIsTrackingSkill;
            EventService.Register(upgradeEvent.Value,FinishTrackICraftPlatform);
            EventService.Register("SkillConditionChanged", OnSkillConditionChanged);
            EventService.Register("UpgradePlateform", OnUpgradePlatform);
            EventService.Register("AnlingCraft", OnPlayerCraft);
            EventService.Register("CodyCraft", OnPlayerCraft);
            EventService.Register("PlayerCarUpgrade", FinishCarUpgrade);
        }

        protected override void OnUnload()
        {
            EventService.UnRegister(upgradeEvent.Value,FinishTrackICraftPlatform);
            EventService.UnRegister("SkillConditionChanged", OnSkillConditionChanged);
            EventService.UnRegister("UpgradePlateform", OnUpgradePlatform);
            EventService.UnRegister("AnlingCraft", OnPlayerCraft);
            EventService.UnRegister("CodyCraft", OnPlayerCraft);
            EventService.UnRegister("PlayerCarUpgrade", FinishCarUpgrade);
        }

        private void TriggerTrackingChangedEvent()
        {
            EventService.Trigger("TrackingChanged");
        }
        /// <summary>
        /// Copies each ItemInfo into a new ItemMaterial and then does the same three steps as
        /// SetTracking: assign, raise TrackingChanged, show the tip.
        /// </summary>
        public void TrackItem(ItemInfo[] items, string reason, string title = null)
        {
            var track = new GeneralTracking()
            {
                reason = reason,
                title = title
            };
            foreach (var itemInfo in items)
            {
                track.trackItems.Add(new ItemMaterial(){ itemId = itemInfo.itemId, count = itemInfo.count});
            }

            CurrentTrack = track;
            TriggerTrackingChangedEvent();
            UIService.ShowHudTip(String.Format(Language.GetTheTranslation("UI_Trackit_Notification"), track.GetTrackTitle()));
        }
        /// <summary>
        /// This track is completed by FinishCarUpgrade whenever PlayerCarUpgrade fires, regardless
        /// of the items it lists.
        /// </summary>
        public void TrackPlayerCar(List<ItemInfo> items, string title)
        {
            PlayerCarTracking new_track = new PlayerCarTracking(items, title);
            SetTracking(new_track);
        }
        public void TrackEnhanceOptions(ItemMaterial[] items, string reason, string title = null)
        {

            var track = new EnhanceTracking()
            {
                reason = reason,
                title = title,
                trackItems = items.ToList()
            };
            SetTracking(track);
        }

        /// <summary>
        /// The previous track is replaced without OnCancel or OnComplete being called on it; only
        /// UnTrack runs those callbacks.
        /// </summary>
        private void SetTracking(TrackingBase tracking)
        {
            CurrentTrack = tracking;
            TriggerTrackingChangedEvent();
            UIService.ShowHudTip(String.Format(Language.GetTheTranslation("UI_Trackit_Notification"), CurrentTrack.GetTrackTitle()));
        }

        public void TrackBenchUpgrade(string platformId, ConsumeItemData[] items = null)
        {
            var track = new UpgradeTracking(platformId, items);
            SetTracking(track);
        }

        /// <summary>
        /// StorageUpgradeTracking does not derive from UpgradeTracking, so neither upgrade handler
        /// below completes it; it ends only through UnTrack or when another track replaces it.
        /// </summary>
        public void TrackStoreageUpgrade(string platformId, ConsumeItemData[] items = null)
        {
            var track = new StorageUpgradeTracking(platformId, items);
            SetTracking(track);
        }

        /// <summary>
        /// Builds the same UpgradeTracking type as TrackBenchUpgrade, so both the upgradeEvent
        /// handler and OnUpgradePlatform can complete it.
        /// </summary>
        public void TrackEfficiencyUpgrade(string platformId, ConsumeItemData[] items = null)
        {
            var track = new UpgradeTracking(platformId, items);
            SetTracking(track);
        }
        public void TrackBenchUpgradeOption(string platformId,string optionId)
        {
            // PlatformUpgradeOptionTracking inherits the base title and description, so the HUD
            // tip shows an empty title.
            var track = new PlatformUpgradeOptionTracking();
            SetTracking(track);
        }
        public void TrackCraftItem(string itemId)
        {
            var track = new CraftTracking(itemId);
            SetTracking(track);
        }

        private void TrackSkillUnlockCondition(string skillId)
        {
            if (string.IsNullOrEmpty(skillId))
            {
                // 如果 skillId 为空，也就说明要取消追踪解锁技能
                UnTrack(false);
                return;
            }
            // Completed later by OnSkillConditionChanged once CodyService reports this skill as
            // unlocked.
            var track = new SkillTracking();
            track.skillId = skillId;
            SetTracking(track);
        }

        /// <summary>
        /// 检查是否为该技能的追踪
        /// </summary>
        /// <param name="skillId"></param>
        /// <returns></returns>
        private bool CheckIsTrackingSkill(string skillId)
        {
            if (CurrentTrack is SkillTracking skillTracking)
            {
                return skillTracking.skillId == skillId;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// OnComplete or OnCancel runs while the track is still current, and only then is the slot
        /// cleared. TrackingChanged is raised even when there was nothing to clear.
        /// </summary>
        public void UnTrack(bool complete = false)
        {
            if (CurrentTrack != null)
            {
                if (complete)
                {
                    CurrentTrack.OnComplete();
                }
                else
                {
                    CurrentTrack.OnCancel();
                }
                this.isFinished = complete;
                CurrentTrack = null;
            }
            TriggerTrackingChangedEvent();
        }

        /// <summary>
        /// Reads the platform id from args[1]. The track is finished only when the ids match.
        /// </summary>
        private void FinishTrackICraftPlatform(object[] args)
        {
            // The id is read from the second argument; "as string" yields null for a non-string
            // payload, which matches only a track whose PlatformId is also null.
            var platformId = args[1] as string;
            if (CurrentTrack is UpgradeTracking upgradeTracking)
            {
                if (upgradeTracking.PlatformId == platformId)
                {
                    FinishCurrentTrack();
                }
            }
        }

        private void OnSkillConditionChanged(object[] args)
        {
            if (CurrentTrack == null)
            {
                return;
            }
            
            if (CurrentTrack is SkillTracking tracking)
            {
                // Every condition change asks CodyService again, so a track whose skill is still
                // locked stays active until a later change unlocks it.
                bool complete = CodyService.CheckSkillUnlocked(tracking.skillId);
                if (complete)
                {
                    UnTrack(true);
                }
            }
        }

        private void FinishCarUpgrade(object[] args)
        {
            if (CurrentTrack == null) return;
            // Any PlayerCarTracking counts as done; the event arguments are not inspected.
            if (CurrentTrack is PlayerCarTracking tracking)
            {
                UnTrack(true);
            }
        }
        
        private void OnUpgradePlatform(object[] args)
        {
            var platformId = args[0] as string;
            if (CurrentTrack is UpgradeTracking tracking)
            {
                // The event carries the id of the platform after the upgrade. If the tracked
                // platform "A" has _Upgradeplatformid "B", an event carrying "B" completes the
                // track; with no database row or a null upgrade id, the tracked id itself is
                // compared instead.
                var data = SingletonData.CraftPlatformDatabase.GetData(tracking.PlatformId);
                var nextPlatformID = data?._Upgradeplatformid ?? tracking.PlatformId;
                if (nextPlatformID == platformId)
                {
                    UnTrack(true);
                }
            }
        }
        private void OnPlayerCraft(object[] args)
        {
            // Listens to the same craft events as StatisticsSystem; any craft of the tracked item
            // id completes the track, whatever count was crafted.
            var itemId = args[0] as string;
            if (CurrentTrack is CraftTracking tracking)
            {
                if (tracking.ItemId == itemId)
                {
                    UnTrack(true);
                }
            }
            
        }
        /// <summary>
        /// Completes the current track through UnTrack, so OnComplete runs and TrackingChanged is
        /// raised.
        /// </summary>
        private void FinishCurrentTrack()
        {
            UnTrack(true);
        }
    }
}
