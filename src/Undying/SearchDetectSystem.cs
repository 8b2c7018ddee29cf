/*
 * Runs periodic searches that match registered detectors against registered targets, and ranks the
 * detectors looking at each target user by distance. OnLoad resets a 4 by 9 table of target sets,
 * indexed by source type and user type, and clears the detector set. It also points the
 * SearchDetectService delegates at this system's add and remove methods, so targets and detectors
 * register through the service. Every updateInterval seconds, OnUpdate refills each detector's
 * list_targetsInRange through FindTargets. Every sixty ticks, OnUpdate_Targeting sorts the
 * detectors recorded for each user and lets only the closest ten find it.
 */
using System;
using System.Collections.Generic;
using Ludiq;
using Sirenix.OdinInspector;
using UnityEngine;
using Undying.Service;

namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/Systems/SearchDetectSystem")]
    public class SearchDetectSystem : GameSystem.GameSystemBase
    {
        #region GameSystemBase

        /// <summary>
        /// Allocates the sets on first load and clears them on later loads, so the table object
        /// itself survives reloads.
        /// </summary>
        protected override void OnLoad()
        {
            for (int i = 0; i < 4; ++i)
            {
                for (int j = 0; j < 9; ++j)
                {
                    if (allTargets[i, j] == null)
                    {
                        allTargets[i, j] = new HashSet<SearchTarget>();
                    }
                    else
                    {
                        allTargets[i, j].Clear();
                    }
                }
            }

            allDetectors.Clear();
            SearchDetectService.AddSearchDetectImpl = AddDetector;
            SearchDetectService.RemoveSearchDetectImpl = RemoveDetector;
            SearchDetectService.AddSearchTargetImpl = AddTarget;
            SearchDetectService.RemoveSearchTargetImpl = RemoveTarget;
            SearchDetectService.SearchDetectAddTargetImpl = SearchDetectAddTarget;
            SearchDetectService.SearchDetectRemoveTargetImpl = SearchDetectRemoveTarget;
        }

        protected override void OnUnload()
        {
            // Only the per-user detector lists are cleared here; the target table and detector set
            // are emptied on the next OnLoad.
            dic_detect.Clear();
        }
        
        private float updateTimer;

        protected override void OnUpdate()
        {
            // Accumulates frame time and runs detection once it reaches updateInterval. Resetting
            // to zero drops the overshoot, so with 0.2 at 60 fps (about 0.0167 s per frame) a pass
            // runs roughly every 12 frames.
            updateTimer += Time.deltaTime;
            if (updateTimer < updateInterval)
            {
                return;
            }

            updateTimer = 0;

            OnUpdate_Detect();
        }

        protected override void OnUpdatePerSixtyTick()
        {
            OnUpdate_Targeting();
        }

        [SerializeField] private bool _debugClose;

        #endregion GameSystemBase

        #region Update Detect

        /// <summary>
        /// First index is (int)SearchSourceType, second is (int)SearchDetectorUserType; allTypes
        /// lists nine user types, one per column.
        /// </summary>
        /// <summary>
        /// Seconds between two detection passes.
        /// </summary>
        [SerializeField] private float updateInterval = 0.2f;
        /// <summary>
        /// Sized 4 by 9 to match GetTargets: the source type cast to int picks the row and the user
        /// type picks the column, with allTypes listing nine user types.
        /// </summary>
        private HashSet<SearchTarget>[,] allTargets = new HashSet<SearchTarget>[4, 9];
        private HashSet<SearchDetect> allDetectors = new HashSet<SearchDetect>();
        private static SearchDetectorUserType[] allTypes = new[]
        {
            SearchDetectorUserType.Animal,
            SearchDetectorUserType.Enemy_Human,
            SearchDetectorUserType.Enemy_Zombie,
            SearchDetectorUserType.NPC,
            SearchDetectorUserType.Player,
            SearchDetectorUserType.Player_Weak,
            SearchDetectorUserType.Player_Zombie,
            SearchDetectorUserType.Robot,
            SearchDetectorUserType.Unknown
        };

        private void OnUpdate_Detect()
        {
            foreach (var detector in allDetectors)
            {
                RefreshTargets(detector);
            }
        }

        private void RefreshTargets(SearchDetect detector)
        {
            var detectorTransform = detector.transform;
            var detectorPosition = detectorTransform.position;
            SearchDetect.SearchDetectorInfo[] detectInfos = detector.GetDetectorInfos;
            SearchDetectState curDetectState = detector.GetCurrentDetectState;
            // A detector without infos keeps its previous list_targetsInRange, because this return
            // comes before the clear.
            if (detectInfos == null)
            {
                return;
            }

            List<SearchTarget> list_targetsInRange = detector.list_targetsInRange;

            // The list is rebuilt from scratch each pass, with every detector info appending its
            // matches in turn.
            list_targetsInRange.Clear();
            foreach (var detectInfo in detectInfos)
            {
                // The found flag switches FindTargets to the enlarged radius and to
                // foundVisionView.
                FindTargets(detector, allTargets, detectInfo, list_targetsInRange, curDetectState == SearchDetectState.Active_Found);
            }
        }

        private static readonly HashSet<SearchTarget> TempSearchTargetSet = new HashSet<SearchTarget>();

        /// <summary>
        /// Collects targets of the info's source type from every user type except ignored ones and
        /// the detector's own type, then adds forced targets. It keeps each candidate that is in
        /// range, not blocked when raycast is set, and inside the vision fan for Sight. Candidates
        /// are deduplicated in a static set, so the method must not be reentered while running.
        /// </summary>
        private static void FindTargets(
            SearchDetect detector,
            HashSet<SearchTarget>[,] targetTable, SearchDetect.SearchDetectorInfo detectInfo,
            List<SearchTarget> outPutList, bool isFoundState)
        {
            var ignoreList = detector.GetIgnoreList;
            var detectorTransform = detector.transform;
            var detectorPosition = detectorTransform.position;

            var detectorType = detector.GetSearcherType();
            var searchType = detectInfo._type;
            // In found state the radius is scaled; for example, radius 10 with _searchFoundMulti
            // 1.5 gives 15.
            var radius = isFoundState ? detectInfo._radius * detectInfo._searchFoundMulti : detectInfo._radius;
            var raycast = detectInfo._raycast;

            TempSearchTargetSet.Clear();
            foreach (var t in allTypes)
            {
                if (ignoreList.Contains(t))
                {
                    continue;
                }

                if (t == detectorType)
                {
                    //自己类型不搜索
                    continue;
                }

                var set = GetTargets(targetTable, searchType, t);
                TempSearchTargetSet.AddRange(set);
            }

            // Forced targets bypass the type and ignore filters but still face the range, raycast
            // and fan checks below. They are kept only if active and if their user's transform
            // carries a Character that is not dead.
            foreach (var t in detector.ForceIncludedTarget)
            {
                if (t == null)
                {
                    continue;
                }

                if (!t.gameObject.activeInHierarchy)
                {
                    continue;
                }

                var user = t.GetSearchTargetUser;
                if (user is null)
                {
                    Debug.LogError("SearchTargetUser Is Null,target", t);
                    continue;
                }

                if (!user.GetTransform().TryGetComponent(out Character character) || character.Dead)
                {
                    continue;
                }

                TempSearchTargetSet.Add(t);
            }

            foreach (var target in TempSearchTargetSet)
            {
                var type = target.SearchTargetUserType;
                var user = target.GetSearchTargetUser;
                if (user == null)
                {
                    continue;
                }

                // Skips targets owned by the detector's own object, compared through the user's
                // transform.
                if (user.GetTransform() == detectorTransform)
                {
                    continue;
                }

                var targetTrans = target.transform;
                var targetPos = targetTrans.position;
                var targetRadius = target.GetRadius;
                var distance = Vector3.Distance(targetPos, detectorPosition);
                // Both sizes add up: a target radius of 2 and a search radius of 15 accept target
                // centers up to 17 away.
                var maxDistance = targetRadius + radius;
                if (distance > maxDistance)
                {
                    continue;
                }

                if (raycast)
                {
                    if (AIUtils.CheckRaycastObstacle(detectorTransform, targetPos, target))
                    {
                        continue;
                    }
                }

                if (searchType == SearchSourceType.Sight)
                {
                    var angle = isFoundState ? detectInfo.foundVisionView : detectInfo._visionView;
                    // An angle of 360 or more means all directions, so the fan test is skipped.
                    if (angle < 360f && !AIUtils.InFanRange(targetPos, detectorTransform, radius, angle))
                    {
                        continue;
                    }
                }

                outPutList.Add(target);
            }
        }

        private static HashSet<SearchTarget> GetTargets(HashSet<SearchTarget>[,] targetTable, SearchSourceType targetType,
            SearchDetectorUserType userType) =>
            targetTable[(int)targetType, (int)userType];

        /// <summary>
        /// The target is stored under its current source and user type, and RemoveTarget looks in
        /// the cell given by the same two values. Both must therefore be unchanged between add and
        /// remove for the entry to leave. Source types other than the four listed are not stored.
        /// </summary>
        private void AddTarget(SearchTarget target)
        {
            var userType = target.SearchTargetUserType;
            switch (target.GetSearchSourceType)
            {
                case SearchSourceType.Sight:
                    allTargets[(int)SearchSourceType.Sight, (int)userType].Add(target);
                    break;
                case SearchSourceType.Sound:
                    allTargets[(int)SearchSourceType.Sound, (int)userType].Add(target);
                    break;
                case SearchSourceType.Heat:
                    allTargets[(int)SearchSourceType.Heat, (int)userType].Add(target);
                    break;
                case SearchSourceType.Smell:
                    allTargets[(int)SearchSourceType.Smell, (int)userType].Add(target);
                    break;
            }
        }

        private void RemoveTarget(SearchTarget target)
        {
            var userType = target.SearchTargetUserType;
            switch (target.GetSearchSourceType)
            {
                case SearchSourceType.Sight:
                    allTargets[(int)SearchSourceType.Sight, (int)userType].Remove(target);
                    break;
                case SearchSourceType.Sound:
                    allTargets[(int)SearchSourceType.Sound, (int)userType].Remove(target);
                    break;
                case SearchSourceType.Heat:
                    allTargets[(int)SearchSourceType.Heat, (int)userType].Remove(target);
                    break;
                case SearchSourceType.Smell:
                    allTargets[(int)SearchSourceType.Smell, (int)userType].Remove(target);
                    break;
            }
        }

        private void AddDetector(SearchDetect detect)
        {
            allDetectors.Add(detect);
        }

        private void RemoveDetector(SearchDetect detect)
        {
            allDetectors.Remove(detect);
        }

        #endregion Update Detect

        #region Update Targeting (OnUpdate60Tick)

        /// <summary>
        /// Maps each target user to the detectors recorded as looking at it. SearchDetectAddTarget
        /// fills it and OnUpdate_Targeting reads it.
        /// </summary>
        private Dictionary<SearchTargetUser, List<SearchDetect>> dic_detect =
            new Dictionary<SearchTargetUser, List<SearchDetect>>();

        /// <summary>
        /// Appends without checking for an existing entry, so one detector can appear more than
        /// once for the same user.
        /// </summary>
        public void SearchDetectAddTarget(SearchTargetUser user, SearchDetect detector)
        {
            var dis = detector.ToTargetDis;
            if (dic_detect.TryGetValue(user, out var detectList))
            {
                detectList.Add(detector);
            }
            else
            {
                var list = new List<SearchDetect> { detector };
                dic_detect[user] = list;
            }
        }

        public void SearchDetectRemoveTarget(SearchTargetUser user, SearchDetect detector)
        {
            if (user is null)
            {
                return;
            }


            // A user that was never added leaves nothing to remove and is ignored.
            if (dic_detect.TryGetValue(user, out var list))
            {
                list.Remove(detector);
            }
        }

        /// <summary>
        /// For each user, insertion-sorts its detectors into tempList by ascending ToTargetDis;
        /// equal distances keep their order because only a strictly smaller value is inserted
        /// ahead. The first ten then get CanFound true and the rest false, so twelve detectors
        /// leave the two farthest unable to find that user. A detector listed under several users
        /// keeps the CanFound value from whichever user's pass runs last.
        /// </summary>
        private void OnUpdate_Targeting()
        {
            foreach (var pair in dic_detect)
            {
                var value = pair.Value;
                tempList.Clear();
                for (var i = 0; i < value.Count; i++)
                {
                    var item = value[i];
                    var inserted = false;
                    for (var j = 0; j < tempList.Count; j++)
                    {
                        var sorted = tempList[j];
                        if (item.ToTargetDis < sorted.ToTargetDis)
                        {
                            inserted = true;
                            tempList.Insert(j, item);
                            break;
                        }
                    }

                    if (!inserted)
                    {
                        tempList.Add(item);
                    }
                }

                for (var i = 0; i < tempList.Count; i++)
                {
                    tempList[i].CanFound = i < 10;
                }
            }
        }

        /// <summary>
        /// Shared scratch list for the sort, cleared per user in OnUpdate_Targeting.
        /// </summary>
        private static List<SearchDetect> tempList = new List<SearchDetect>();


        /// <summary>
        /// Inserts the given detectors into tempList in ascending ToTargetDis order without
        /// clearing tempList first, so any previous contents take part in the ordering.
        /// </summary>
        private void SortByDistance(List<SearchDetect> list)
        {
            for (var i = 0; i < list.Count; i++)
            {
                var item = list[i];
                var inserted = false;
                for (var j = 0; j < tempList.Count; j++)
                {
                    var sorted = tempList[j];
                    if (item.ToTargetDis < sorted.ToTargetDis)
                    {
                        inserted = true;
                        tempList.Insert(j, item);
                        break;
                    }
                }

                if (!inserted)
                {
                    tempList.Add(item);
                }
            }
        }

        #endregion Update Targeting
    }
}
