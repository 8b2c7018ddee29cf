/*
 * Game system that manages zombie herds occupying locations. On each WakeUp event, it resizes the
 * world's herd list to the count configured for the current day, or to zero when no config covers
 * the day. It copies that config's duration and gap onto every herd and then advances each one: an
 * active herd ends after lastDay days, and an ended one moves to a new random location after
 * gapDay days. Story herds are added through ZombieService with a fixed end time and are purged
 * once expired when the system starts running. CheckLocationHasZombieHerd answers for both lists,
 * and on load a one-time tutorial appears if the current location has a herd.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using Undying;
using Undying.GameCharacter;
using Undying.GameData;
using Undying.GameSystem;
using Undying.Service;
using Undying.World;

namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/Systems/ZombieHerdSystem")]
    public class ZombieHerdSystem : GameSystemBase
    {
        /// <summary>
        /// Locations never chosen for a random herd.
        /// </summary>
        [SerializeField] private List<string> nonHerdLocationList;
        /// <summary>
        /// A location is excluded from random herds while any of its listed quests is running.
        /// </summary>
        [SerializeField] private List<MissionDisableHerdConfig> missionDisableHerdConfigs;
        [SerializeField] private ZombieHerdConfig[] configs;

        const string TutorialKey = "ShowedHerdTutorial";
        [System.Serializable]
        public class ZombieHerdConfig
        {
            /// <summary>
            /// lastTime and gapTime are copied to each herd's lastDay and gapDay, the days of
            /// duration and of pause.
            /// </summary>
            public int lastTime;
            public int gapTime;
            /// <summary>
            /// A config applies from zombieHerdStartDay inclusive to zombieHerdEndDay exclusive;
            /// with the defaults 10 and 10 it covers no day.
            /// </summary>
            public uint zombieHerdStartDay = 10;
            public uint zombieHerdEndDay = 10;
            public int zombieHerdCount = 1;
        }

        [System.Serializable]
        public class MissionDisableHerdConfig
        {
            public string locationId;
            public string[] questIds;
        }

        /// <summary>
        /// Set in OnLoad to the most recently loaded instance.
        /// </summary>
        public static ZombieHerdSystem Instance { get; private set; }

        protected override async void OnLoad()
        {
            // bind singleton
            Instance = this;
            // register service
            ZombieService.CheckLocationHasHerdImpl = CheckLocationHasZombieHerd;
            ZombieService.AddStoryZombieHerdImpl = AddStoryHerd;
            // register event
            EventService.Register("WakeUp", OnWakeUp);
            // FirstMeetHerdChecker runs only after SpecifiedModeSystemGroup.Instance exists,
            // polled by yielding; OnLoad returns to its caller at the first yield.
            while (SpecifiedModeSystemGroup.Instance == null)
                await Task.Yield();
            FirstMeetHerdChecker();
        }

        protected override void OnStartRunning()
        {
            // clear overtime story herds
            var currentTime = TimeService.GetGameTotalSeconds();
            // Story herds carry a fixed herdOverTime, so expiry here needs no isOver flag.
            GameWorldBase.Instance.storyZombieHerds.RemoveAll(x => currentTime >= x.herdOverTime);
        }

        protected override void OnUnload()
        {
            EventService.UnRegister("WakeUp", OnWakeUp);
            ZombieService.herdGens.Clear();
        }

        protected override void OnDrawGUI()
        {
            if (GameWorldBase.Instance == null)
                return;
            if (GameWorldBase.Instance.zombieHerds == null)
                return;
            foreach (var herd in GameWorldBase.Instance.zombieHerds)
            {
                if (herd != null)
                {
                    GUILayout.Label(
                        $"\n\n尸潮（地点、持续、下次间隔、是否已结束）：{herd.locationId}, {herd.lastDay}, {herd.gapDay}, {herd.isOver}");
                }
            }
        }

        public void AddOneZombieHerd(uint lastDay, uint gapDay)
        {
            if (GameWorldBase.Instance.zombieHerds == null)
                return;   
            
            // If no location is free, RandomZombieHerd logs and leaves the herd without a
            // location, but it is still appended.
            var herd = new ZombieHerd() { lastDay = lastDay, gapDay = gapDay};
            RandomZombieHerd(herd);
            GameWorldBase.Instance.zombieHerds.Add(herd);
        }

        public void RemoveOneZombieHerd()
        {
            if (GameWorldBase.Instance.zombieHerds == null)
                return;
            if (GameWorldBase.Instance.zombieHerds.Count == 0)
                return;

            // Removes the oldest herd first.
            GameWorldBase.Instance.zombieHerds.RemoveAt(0);
        }

        /// <summary>
        /// True while any herd not marked over, regular or story, sits at the location; the world
        /// or list being missing counts as no herd.
        /// </summary>
        public bool CheckLocationHasZombieHerd(string locationId)
        {
            if (GameWorldBase.Instance == null || GameWorldBase.Instance.zombieHerds == null)
                return false;
            foreach (var herd in GameWorldBase.Instance.zombieHerds)
            {
                if (herd != null)
                {
                    if (!herd.isOver)
                    {
                        if (herd.locationId == locationId)
                            return true;
                    }
                }
            }
            foreach (var herd in GameWorldBase.Instance.storyZombieHerds)
            {
                if (herd != null)
                {
                    if (!herd.isOver)
                    {
                        if (herd.locationId == locationId)
                            return true;
                    }
                }
            }
            return false;
        }

        void CheckAndEnableZombieHerd()
        {
            if (GameWorldBase.Instance.zombieHerds == null)
                return;

            // Suppose it is day 12 and a config for days 10..15 wants 3 herds while 1 exists: two
            // are added. If no config covers the day, the target is 0 and every herd is removed.
            int day = TimeService.GetCurrentDay();
            var curNumberCfg = FindConfig(day);
            int targetZombieHerdNum = 0;
            targetZombieHerdNum = curNumberCfg != null ? curNumberCfg.zombieHerdCount : 0;
            int currZombieHerdNum = GameWorldBase.Instance.zombieHerds.Count;

            // 应该生成的堆数与已经生成的堆数不一致时，重置
            if (curNumberCfg != null && targetZombieHerdNum > currZombieHerdNum)
            {
                var diff = targetZombieHerdNum - currZombieHerdNum;
                for (int i = 0; i < diff; i++)
                {
                    AddOneZombieHerd(
                        ((uint)curNumberCfg.lastTime),
                        ((uint)curNumberCfg.gapTime)
                        );
                }
            }
            else if (targetZombieHerdNum < currZombieHerdNum)
            {
                var diff = currZombieHerdNum - targetZombieHerdNum;
                for (int i = 0; i < diff; i++)
                {
                    RemoveOneZombieHerd();
                }
            }

            // 数值调整
            if (curNumberCfg != null)
            {
                // Existing herds are retuned to the current config even when the count already
                // matched.
                foreach (var zombie in GameWorldBase.Instance.zombieHerds)
                {
                    zombie.lastDay = ((uint)curNumberCfg.lastTime);
                    zombie.gapDay = ((uint)curNumberCfg.gapTime);
                }
            }
        }
        
        void RandomZombieHerd(ZombieHerd zombieHerd)
        {
            var currentLocation = GameLocationService.GetLocationIdByLevelId(LevelService.GetCurrentLevelId());

            // Candidates start as every location and then lose the current one, the configured
            // non-herd ones, Cody's scene location, those that already hold a regular herd, and
            // those blocked by running quests.
            List<string> lockedLocations = GameLocationService.GetAllLocations().ToList();
            lockedLocations.RemoveAll(n => n == currentLocation);
            lockedLocations.RemoveAll(n => nonHerdLocationList.Contains(n));
            if (!string.IsNullOrEmpty(CodyService.SceneId))
            {
                var targetLocationId = GameLocationService.GetLocationIdByLevelId(CodyService.SceneId);
                lockedLocations.RemoveAll(n => n == targetLocationId);
            }

            // A herd being relocated is itself in this list, so its own current location is
            // excluded too; a herd being added is not in it yet.
            var existHerdLocations = GameWorldBase.Instance.zombieHerds.Select(x => x.locationId);
            lockedLocations.RemoveAll(n => existHerdLocations.Contains(n));
                
            foreach (var missionDisableHerdCfg in missionDisableHerdConfigs)
            {
                var checkLocationId = missionDisableHerdCfg.locationId;
                if (lockedLocations.Contains(checkLocationId) &&
                    missionDisableHerdCfg.questIds.Any(StorylineService.CheckQuestRunning))
                {
                    lockedLocations.Remove(checkLocationId);
                }
            }
                
            if (lockedLocations.Count == 0)
            {
                Debug.LogError("已解锁的Location数量不足，随机生成herd失败！");
                return;
            }
                
            // Random.Range with ints excludes the upper bound, so every index in the list can be
            // picked.
            var locationId = lockedLocations[UnityEngine.Random.Range(0, lockedLocations.Count)];
            
            zombieHerd.locationId = locationId;
            zombieHerd.isOver = false;
            // The start time drives UpdateZombieHerd's end check.
            zombieHerd.herdStartTime = TimeService.GetGameTotalSeconds();
        }
        

        void FirstMeetHerdChecker()
        {
            if (ZombieService.CheckLocationHasHerd(GameLocationService.GetLocationIdByLevelId(LevelService.GetCurrentLevelId())))
            {
                if (!BlackboardService.GetBool(TutorialKey, false))
                {
                    // On the first meeting, the affection event fires when the tutorial dialog
                    // closes; afterwards it fires immediately.
                    Action closeCall = () =>
                    {
                        CodyAffectionEventService.CallCodyAffectionEvent(CodyAffectionEventName.KAC_ZombieAll);
                    };
                    var tutorialPerformance = new Undying.GameCharacter.Performance.CustomPerformance(() =>
                        {
                            GameUI.Instance.Dialog.Show("Dialog_Tutorial")
                                .SendData("Tutorial_ZombieCrowd",closeCall);
                            // The flag is set as the dialog opens, so the tutorial is queued only
                            // once.
                            BlackboardService.SetBool(TutorialKey, true);
                        },
                        () => !GameUI.Instance.Dialog.IsShow("Dialog_Tutorial"));
                    // Without a PerformanceSystem the tutorial is not queued and the flag stays
                    // unset, so a later load checks again.
                    if(Undying.GameCharacter.Performance.PerformanceSystem.Instance != null)
                        Undying.GameCharacter.Performance.PerformanceSystem.Instance
                            .AddPerformanceToQueue(tutorialPerformance);
                }
                else
                {
                    CodyAffectionEventService.CallCodyAffectionEvent(CodyAffectionEventName.KAC_ZombieAll);
                }
            }
        }

        ZombieHerdConfig FindConfig(int day)
        {
            // When ranges overlap, the first matching config in array order wins.
            foreach (var cfg in configs)
            {
                if (day >= cfg.zombieHerdStartDay && day < cfg.zombieHerdEndDay)
                    return cfg;
            }

            return null;
        }

        void OnWakeUp(object[] args)
        {
            // Resizing comes first, so herds added now are also visited below; their start time is
            // now, so they stay active.
            CheckAndEnableZombieHerd();
            UpdateZombieHerd();
        }

        void UpdateZombieHerd()
        {
            var time = TimeService.GetGameTotalSeconds();

            if (GameWorldBase.Instance.zombieHerds == null)
                return;
            foreach (var herd in GameWorldBase.Instance.zombieHerds)
            {
                if (herd.isOver)
                {
                    // Times are game seconds: a gapDay of 2 requires more than 172800 seconds
                    // since herdOverTime, so exactly one full period is not yet enough.
                    if (time - herd.herdOverTime > herd.gapDay * 24 * 3600)
                    {
                        RandomZombieHerd(herd);
                    }
                }
                else
                {
                    if (time - herd.herdStartTime > herd.lastDay * 24 * 3600)
                    {
                        // Records the end time that the gap check above measures from.
                        herd.herdOverTime = time;
                        herd.isOver = true;
                    }
                }
            }
        }

        private void AddStoryHerd(string locationId,int days)
        {
            // Ends days × 86400 seconds from now, for example 259200 for 3 days. isOver stays
            // false, so the herd counts until OnStartRunning purges it.
            GameWorldBase.Instance.storyZombieHerds.Add(new ZombieHerd()
            {
                locationId = locationId,
                lastDay = (uint)days,
                herdStartTime = TimeService.GetGameTotalSeconds(),
                herdOverTime = TimeService.GetGameTotalSeconds() + (uint)(days * 3600*24)
            });
        }
        
        private void RemoveStoryHerd(string locationId)
        {
            // Removes every story herd at the location, whether expired or not.
            GameWorldBase.Instance.storyZombieHerds.RemoveAll(x => x.locationId == locationId);
        }
    }
}
