/*
 * Decides when Cody runs away from home and carries out the departure. OnLoad points CodyService's
 * leave-home delegates at this system's private methods, so other code reaches them through
 * CodyService. The affection threshold is read from leaveAffectionValues, indexed by a departure
 * count kept as a string on the blackboard. Each LeaveHome call raises that count, so later checks
 * read the next entry. While Cody is away, an update every sixty ticks narrows the hunger and
 * thirst ranges.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Undying.GameCharacter;
using Undying.GameCharacter.Player;
using Undying.GameSystem;
using Undying.Service;
using Undying.World;
using UnityAtoms.BaseAtoms;
using UnityEngine;
using UnityEngine.Serialization;

namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/Systems/CodyLeaveHomeSystem")]
    public class CodyLeaveHomeSystem : GameSystemBase
    {
        /// <summary>
        /// Blackboard key under which the departure count is stored as a decimal string;
        /// GetLeveHomeAffectionIndex reads it.
        /// </summary>
        private const string LeaveAffectionValue = "LeaveAffectionValue";
        [SerializeField]
        private bool forceLeave;
        [SerializeField]
        private float leaveHomeAffectionRangeSize = 10;
        [SerializeField]
        private VoidBaseEventReference beCareEvent;
        /// <summary>
        /// Affection thresholds, one per departure: entry i applies after i departures. With {30,
        /// 20}, the first departure needs affection at or below 30 and the second at or below 20;
        /// past the end the threshold becomes 0.
        /// </summary>
        [SerializeField]
        private float[] leaveAffectionValues;

        [SerializeField]
        private BoolReference foundCody;
        private bool CloseToLeaveHome => IsCloseToLeaveHome();
        
        protected override void OnLoad()
        {
            RegisterServiceImpl();
            beCareEvent.Event.Register(OnBeCare);
            foundCody.Value = false;
        }

        private void RegisterServiceImpl()
        {
            CodyService.LeveHomeImpl = LeaveHome;
            CodyService.CheckOverLeaveHomeAffectionImpl = CheckOverLeaveHomeAffection;
            CodyService.IsCloseToLeaveHomeImpl = IsCloseToLeaveHome;
            CodyService.IsNearCloseToLeaveHomeImpl = IsNearCloseToLeaveHome;
            CodyService.GetLeaveHomeAffectionIndexImpl = GetLeveHomeAffectionIndex;
        }
        
        protected override void OnUpdatePerSixtyTick()
        {
            if (!SaveService.SaveLoaded)
            {
                return;
            }

            // Away from home, the lower bound of hunger and thirst is 10 instead of 0. This is
            // reapplied every sixty ticks, so it follows changes to HasLeave within that interval.
            if (CodyService.HasLeave)
            {
                CodyService.SetAttributeRange("Hunger", new Vector2(10, 100));
                CodyService.SetAttributeRange("Thirsty", new Vector2(10,100));
            }
            else
            {
                CodyService.SetAttributeRange("Hunger", new Vector2(0, 100));
                CodyService.SetAttributeRange("Thirsty", new Vector2(0,100));
            }
        }
        
        protected override void OnUnload()
        {
            beCareEvent.Event.Unregister(OnBeCare);
            foundCody.Value = false;
        }

        private bool CheckOverLeaveHomeAffection()
        {
            var cody = CharacterService.GetCody();
            // Only a Cody that implements IPartner can be judged; otherwise the answer is false
            // even with forceLeave set.
            if (cody is not IPartner)
            {
                return false;
            }
            var affection = cody.GetAttributeValue("Affection");
            var leaveHomeAffection = GetLeaveHomeAffection();
            // Uses <=, so affection exactly equal to the threshold already counts as over.
            return affection <= leaveHomeAffection || forceLeave;
        }
        
        private float GetLeaveHomeAffection()
        {
            var affectionIndex = GetLeveHomeAffectionIndex();
            // An index past the end of the array yields threshold 0, so only affection at or below
            // 0 passes the check.
            if (affectionIndex >= leaveAffectionValues.Length)
            {
                return 0;
            }
            return leaveAffectionValues[affectionIndex];
        }
        
        private void LeaveHome(bool toEmptyLevel)
        {
            var cody = CharacterService.GetCody();
            cody?.Destroy();
            // A sick Cody leaves cured, with health set to 50.
            if (GameWorldBase.Instance.cody.Sickness)
            {
                CodyService.IsSickness = false;
                CodyService.SetAttributeValue("Health", 50);
            }
            CodyService.HasLeave = true;
            BlackboardService.SetBool(LeaveAffectionValue, true);
            GameWorldBase.Instance.cody.codyLeaveHomeTimeStamp = TimeService.GetGameTotalSeconds();
            
            var sceneId = string.Empty;
            if (!toEmptyLevel)
            {
                var zombieHerdLocationIds = GetZombieHerdLocations();
                // Candidates are all available locations except the one holding the current level
                // and any that hold a zombie herd; one of them is picked uniformly at random.
                var locations = GameLocationService.GetAllAvailableLocations()
                    .Where(x =>
                    {
                        var levelId = GameLocationService.GetLocationIdByLevelId(LevelService.GetCurrentLevelId());
                        return x != levelId;
                    })
                    .Where(x => !zombieHerdLocationIds.Contains(x))
                    .ToArray();
                if (locations.Length > 0)
                {
                    var locationDefine = GameLocationService.GetLocationDefineByLocationId(locations[UnityEngine.Random.Range(0, locations.Length)]);
                    sceneId = locationDefine.sceneId;
                }
                
                // Falls back to "Town" when no location qualifies or the chosen definition has an
                // empty scene id; with toEmptyLevel the scene id stays empty.
                if (string.IsNullOrEmpty(sceneId))
                {
                    sceneId = "Town";
                }
            }
            GameWorldBase.Instance.cody.CurrentLevelId = sceneId;
            CodyService.SceneId = sceneId;
            Debug.LogError("Cody离家出走到" + sceneId);
            // The index is raised after the scene is chosen and before the team and event
            // notifications, so listeners already see the next threshold.
            IncreaseLeaveHomeAffectionIndex();
            CodyService.OnCodyLeaveTeam();
            EventService.TriggerCodyLeaveHomeEvent();
        }

        private void IncreaseLeaveHomeAffectionIndex()
        {
            var index = GetLeveHomeAffectionIndex();
            // Stores index + 1 as a string; starting from the default "0", the first departure
            // writes "1".
            BlackboardService.SetString(LeaveAffectionValue, (index + 1).ToString());
        }
        
        private int GetLeveHomeAffectionIndex()
        {
            var affectionIndex = int.Parse(BlackboardService.GetString(LeaveAffectionValue, 0.ToString()));
            return affectionIndex;
        }

        private void OnBeCare()
        {
            
        }
        
        private HashSet<string> GetZombieHerdLocations()
        {
            var ids = new HashSet<string>();
            // A missing herd list yields an empty set, and duplicate location ids collapse into
            // one entry.
            if (GameWorldBase.Instance.zombieHerds == null)
            {
                return ids;
            }
            foreach (var zombieHerd in GameWorldBase.Instance.zombieHerds)
            {
                ids.Add(zombieHerd.locationId);
            }

            return ids;
        }

        private bool IsCloseToLeaveHome()
        {
            // Outside play mode the result is false and no service is queried, which covers reads
            // of CloseToLeaveHome in the editor.
            if (!Application.isPlaying)
            {
                return false;
            }
            var affection = CodyService.GetAttributeValue("Affection");
            var leaveHomeAffection = GetLeaveHomeAffection();
            // Strict <: with threshold 30 and range size 10, affection 39.9 counts as close and 40
            // does not.
            return affection < leaveHomeAffection + leaveHomeAffectionRangeSize;
        }

        private bool IsNearCloseToLeaveHome()
        {
            var affection = CodyService.GetAttributeValue("Affection");
            var leaveHomeAffection = GetLeaveHomeAffection();
            // Same test with a fixed margin of 5: threshold 30 gives true only below 35.
            return affection < leaveHomeAffection + 5;
            
        }
    }
}
