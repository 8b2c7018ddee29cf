/*
 * Tracks achievement progress against configured targets. Each public call first looks up the
 * achievement's config in the database. Increments go to the public save service for global
 * records, or to the current game world's record library otherwise. The resulting count is
 * published through AchievementService, and OnRecordCountReach is raised when the count equals the
 * configured target. Initialize does nothing, so the layer can be used right after construction.
 */
using System;
using Undying.Save;
using Undying.Service;
using Undying.World;
using UnityEngine;

namespace Undying.Achievement
{
    /// <summary>
    /// 有持久化的成就记录数据层
    /// </summary>
    public class PersistentAchievementDataLayer : IAchievementDataLayer
    {
        /// <summary>
        /// Source of every achievement config; each public call resolves its id here to get the
        /// dataId, the isGlobal flag and the target count.
        /// </summary>
        private readonly AchievementDatabase _database;

        public PersistentAchievementDataLayer(AchievementDatabase database)
        {
            _database = database;
        }

        public void Initialize()
        {
            
        }

        /// <summary>
        /// Increments the record stored under dataId and returns the new count, from the save
        /// service when global and from the active world's library otherwise. Either way the count
        /// is published before it is returned.
        /// </summary>
        private int AddRecord(string dataId, bool isGlobal)
        {
            int count = 0;
            if (isGlobal)
            {
                count = PublicSaveService.AddAchievementRecord(dataId);
            }
            else
            {
                // The null-conditional also covers a missing GameWorldBase instance, so both that
                // case and a null library end in the exception below.
                AchievementRecordLibrary achievementRecordLibrary = GameWorldBase.Instance?.achievementRecordLibrary;
                if (achievementRecordLibrary == null)
                    throw new Exception("成就记录库为空");
                count = achievementRecordLibrary.AddRecord(dataId);
            }
            // 发布事件
            AchievementService.UpdateRecord(dataId, count);
            return count;
        }

        /// <summary>
        /// 添加记录
        /// </summary>
        public void AddRecord(string achievementId)
        {
            var config = _database.FindAchievementConfig(achievementId);
            if (config == null)
            {
                Debug.LogError($"无法找到成就{achievementId}的成就配置");
                return;
            }
            var dataId = config.dataId;
            // An achievement with no dataId has nothing to count, so it is skipped with no event
            // and no publish.
            if (string.IsNullOrEmpty(dataId))
                return;
            int recordCount = AddRecord(dataId, config.isGlobal);
            // Equality rather than >= fires the event only on the call that reaches the target:
            // with count 3 the third increment returns 3 and fires, and the fourth returns 4 and
            // does not.
            if (recordCount == config.count)
                OnRecordCountReach?.Invoke(achievementId);
        }

        /// <summary>
        /// 设置某项成就记录次数
        /// </summary>
        public void SetRecordCount(string id, int count)
        {
            var config = _database.FindAchievementConfig(id);
            if (config == null)
            {
                Debug.LogError($"无法找到成就{id}的成就配置");
                return;
            }
            var newCount = 0;
            if (!config.isGlobal)
            {
                AchievementRecordLibrary achievementRecordLibrary = GameWorldBase.Instance.achievementRecordLibrary;
                achievementRecordLibrary.SetRecordCount(config.dataId, count);
                // Reads the value back from the library instead of reusing the argument, so the
                // published number is whatever the library kept.
                newCount = achievementRecordLibrary.GetRecordCount(config.dataId);
            }
            AchievementService.UpdateRecord(config.dataId, newCount);
            if (newCount == config.count)
                OnRecordCountReach?.Invoke(id);
        }
        /// <summary>
        /// 达到成就记录次数额事件，参数为成就id
        /// </summary>
        public event Action<string> OnRecordCountReach;
    }
}
