/*
 * Data for mission tracking tips. MissionTip is the base: time, progress, sub-mission items and
 * rewards are plain fields, and its virtual properties default to inactive, untracked, not main
 * and empty. ConfigBasedMissionTip fills those properties from a MissionTipConfig and from live
 * storyline state. Each query recomputes from the current task states rather than caching.
 */
using System;
using System.Collections.Generic;
using GraphProcessor;
using UnityAtomsCustom;
using Undying.Actor;
using Undying.World;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Undying.Storyline
{
    // 任务追踪tip
    public abstract class MissionTip
    {
        public uint time;
        public float progress;
        public List<SubMissionItemData> subMissionItems;
        public List<Item.ItemInfo> rewards;

        public virtual bool Active => false;

        public virtual bool IsMainMission => false;

        public virtual string TitleTerm => string.Empty;

        public virtual string DescriptionTerm => string.Empty;

        public virtual string LocationId => string.Empty;

        public virtual bool IsTracked => false;
        
        public virtual MissionTipConfig Config => null;
    }
    
    // 任务追踪自定义MissionTip基础数据，用hiding创建新class来避免序列化时获得空数据
    [Serializable]
    public class MissionTipConfig
    {
        public string[] tasks;
        public string title;
        public string des;
        public string location;
        public CounterConfig counterConfig;
        public string countdownKey;
        /// <summary>
        /// Starts as an empty list so a config built in code has no null item list.
        /// </summary>
        public List<NeedItem> needItems = new List<NeedItem>();
    }
    
    [Serializable]
    public class NeedItem
    {
        public string itemId;
        public int count;
    }

    public class TrackTipConfig : MissionTipConfig
    {
        public bool isFinished;
    }


    // 任务追踪自定义MissionTip
    public class ConfigBasedMissionTip : MissionTip
    {
        private readonly MissionTipConfig _config;
        private StorylinePublicAPI _storylinePublicAPI;

        /// <summary>
        /// True as soon as any non-empty task id in the config is running. An empty tasks array
        /// gives false.
        /// </summary>
        public override bool Active
        {
            get
            {
                var active = false;
                foreach (var task in _config.tasks)
                {
                    if (!string.IsNullOrEmpty(task) && StorylineService.CheckTaskRunning(task))
                    {
                        active = true;
                        break;
                    }
                }

                return active;
            }
        }

        public override string TitleTerm => _config.title;

        public override string DescriptionTerm => _config.des;

        /// <summary>
        /// The tip counts as main if any listed task is a main task according to the storyline API
        /// passed in at construction.
        /// </summary>
        public override bool IsMainMission
        {
            get
            {
                var isMainMission = false;
                foreach (var task in Tasks)
                {
                    if (!string.IsNullOrEmpty(task) && _storylinePublicAPI.CheckTaskIsMain(task))
                    {
                        isMainMission = true;
                        break;
                    }
                }

                return isMainMission;
            }
        }

        public override string LocationId => _config.location;

        /// <summary>
        /// Tracked when any listed task id equals the storyline's tracked main id. Empty entries
        /// are not skipped here, unlike in Active and IsMainMission.
        /// </summary>
        public override bool IsTracked
        {
            get
            {
                foreach (var task in Tasks)
                {
                    if (GameWorldBase.Instance.storyline.trackedMainId == task)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        public bool AppendCounter => _config.counterConfig != null;

        /// <summary>
        /// Reads counterConfig without a null check, so check AppendCounter first.
        /// </summary>
        public int CounterValue => CounterService.GetCounterValue(_config.counterConfig.Key);

        public int CounterMaxValue => _config.counterConfig.Max;

        public string[] Tasks => _config.tasks;

        /// <summary>
        /// A countdown is shown only when the config has a non-empty countdown key.
        /// </summary>
        public bool AppendCountdown => !string.IsNullOrEmpty(_config.countdownKey);

        public string CountdownKey => _config.countdownKey;

        public override MissionTipConfig Config => _config;

        /// <summary>
        /// Keeps the given config object itself, so later changes to that object show up in every
        /// property.
        /// </summary>
        public ConfigBasedMissionTip(MissionTipConfig config, StorylinePublicAPI storylinePublicAPI)
        {
            _config = config;
            _storylinePublicAPI = storylinePublicAPI;
        }
    }
}
