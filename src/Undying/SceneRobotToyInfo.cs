/*
 * Save record of a placed robot toy, plus static helpers over its item data. Progress lives on the
 * item as the float CurrentValue. Whole units count as collectable items, and
 * ResetCollectionProgress keeps only the fraction. GetRobotSceneInfo locates the scene's robot
 * settings through an Atoms tag.
 */
using UnityAtoms.BaseAtoms;
using UnityEngine;
using UnityAtomsCustom;
using Undying.Actor;
using Undying.Item;

namespace Undying
{
    using ItemInfo = Undying.Item.ItemInfo;
    using Undying.Service;

    [System.Serializable]
    public class RobotToyActorInfo : GameActor
    {
        public ItemInfo robotToy;

        /// <summary>
        /// Game seconds at placement; collection time is measured from it.
        /// </summary>
        public float placedTimeStamp;

        public float collectionProgress;
    }

    public static class RobotToyHelper
    {
        private const string SceneRobotSettingTag = "RobotToy_SceneInfo";
        /// <summary>
        /// Returns null when no object carries the tag.
        /// </summary>
        public static RobotToy_SceneInfo GetRobotSceneInfo()
        {
            var tagObj = AtomicTags.FindByTag(SceneRobotSettingTag);

            if (tagObj != null)
            {
                return tagObj.GetComponent<RobotToy_SceneInfo>();
            }

            return null;
        }
        
        /// <summary>
        /// A CurrentValue of 0.7 truncates to 0 and is not collectable; 1.3 gives 1 and is.
        /// </summary>
        public static bool IsCollectable(ItemInfo robot)
        {
            var count = GetCollectCount(robot);
            return count >= 1;
        }

        public static int GetCollectCount(ItemInfo robot)
        {
            if (robot.TryGetMutablePropertyValue("CurrentValue", out var progress))
            {
                return (int)progress.AsFloat();
            }

            return 0;
        }
        

        /// <summary>
        /// Falls back to 10 when the item has no MaxValue.
        /// </summary>
        public static int GetMaxCount(ItemInfo robot)
        {
            if (robot.TryGetMutablePropertyValue("MaxValue", out var maxCount))
            {
                return (int)maxCount.AsFloat();
            }
            
            return 10;
        }

        /// <summary>
        /// Strips whole units and keeps the fraction: 3.4 leaves 0.4. Unlike GetCollectCount, this
        /// reads CurrentValue without a presence check.
        /// </summary>
        public static void ResetCollectionProgress(ItemInfo robot)
        {
            var currentProgress = robot.GetMutablePropertyValue("CurrentValue").AsFloat();
            var currentCount = GetCollectCount(robot);

            var remainProgress = currentProgress - currentCount;
            
            robot.SetMutablePropertyValue("CurrentValue",remainProgress);
        }
    }
}
