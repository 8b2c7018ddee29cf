/*
 * Holds dungeon configuration: dungeons, events, event locations, level and location configs, and
 * the talk-attribute relation configs behind NPC bubbles. InitDatabase must run before the keyed
 * lookups and the NPC talk helpers. It rebuilds the level and location dictionaries by id, splits
 * randomizable talk configs into male and female lists, and indexes the non-random ones by
 * situation. Level and location lookups then go through those dictionaries, while event and
 * event-location lookups scan their arrays in order and return the first match. Filter yields the
 * dungeons whose every filter condition accepts a context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/Dungeon/DungeonDatabase")]
    public class DungeonDatabase : ScriptableObject
    {
        public static string AssetPath = "Assets/_GameAssets/Groups/DefaultLocalGroup/Dungeon/DungeonDatabase.asset";

        [SerializeField] private DungeonConfigAsset[] dungeons;
        [SerializeField] public DungeonEventBase[] dungeonEvents;
        public DungeonEventLocation[] dungeonEventLocations;
        [SerializeField] public DungeonLevelConfig[] dungeonLevelConfigs;
        [SerializeField] private List<DungeonLocationConfig> dungeonLocationConfigs;
        public DungeonInteractBubbleConfigAsset dungeonInteractBubbleConfigs;

        //20250409用于优化性能
        private readonly Dictionary<string, DungeonLevelConfig> _dungeonLevelConfigDict = new Dictionary<string, DungeonLevelConfig>();
        /// <summary>
        /// Filled only by InitDatabase from dungeonLocationConfigs. Until then this and the level
        /// dictionary are empty, so both Get...Config methods return false.
        /// </summary>
        private Dictionary<string, DungeonLocationConfig> _dungeonLocationConfigs = new Dictionary<string, DungeonLocationConfig>();

        #region 逃跑概率

        /// <summary>
        /// The Range attributes bound each rate in the inspector. Level and location defaults may
        /// span 0 to 1, while the circle and home-distance ranges are capped at 0.15 and 0.30.
        /// </summary>
        [Range(0, 1)] [SerializeField] public float levelDefaultEscapeFailRate = 0.100f;
        [Range(0, 1)] [SerializeField] public float locationDefaultEscapeFailRate = 0.010f;
        [Range(0, 0.15f)] [SerializeField] public float locationCircleEscapeFailRateRange = 0.150f;
        [Range(0, 0.30f)] [SerializeField] public float homeDistanceEscapeFailRateRange = 0.300f;

        #endregion

        /// <summary>
        /// Randomizable talk configs split by gender. They stay null until InitDatabase runs.
        /// </summary>
        private List<TalkAttributeRelationConfig> talkAttriRelations_canRandom_Male;
        private List<TalkAttributeRelationConfig> talkAttriRelations_canRandom_Female;

        public DungeonConfigAsset[] AllDungeons => dungeons;
        public DungeonEventBase[] AllDungeonEvents => dungeonEvents;

        /// <summary>
        /// Lazily yields, in array order, each dungeon whose Filters all pass Check against
        /// context. The first failing condition stops checking that dungeon, and a dungeon with an
        /// empty Filters array always passes.
        /// </summary>
        public IEnumerable<DungeonConfigAsset> Filter(DungeonFilterContext context)
        {
            foreach (var d in dungeons)
            {
                var containsAll = true;
                foreach (var dungeonFilterCondition in d.Filters)
                {
                    if (dungeonFilterCondition.Check(context))
                    {
                        continue;
                    }

                    containsAll = false;
                    break;
                }

                if (!containsAll)
                {
                    continue;
                }

                yield return d;
            }
        }

        /// <summary>
        /// Clears before refilling, so calling it again rebuilds the lookups instead of appending.
        /// Dictionary.Add throws ArgumentException on a duplicate LevelId or locationId, which
        /// stops the method and leaves the remaining configs unindexed.
        /// </summary>
        public void InitDatabase()
        {
            _dungeonLevelConfigDict.Clear();
            foreach (var dungeonLevelConfig in dungeonLevelConfigs)
            {
                _dungeonLevelConfigDict.Add(dungeonLevelConfig.LevelId, dungeonLevelConfig);
            }

            _dungeonLocationConfigs.Clear();
            foreach (var dungeonLocationConfig in dungeonLocationConfigs)
            {
                _dungeonLocationConfigs.Add(dungeonLocationConfig.locationId, dungeonLocationConfig);
            }

            // Gender is matched as an exact, case-sensitive string, so a randomizable config with
            // any other gender value lands in neither list.
            talkAttriRelations_canRandom_Male = dungeonInteractBubbleConfigs.TalkAttributeRelationConfigs
                .Where(x => x.CanRandom && x.Gender == "Male").ToList();
            talkAttriRelations_canRandom_Female = dungeonInteractBubbleConfigs.TalkAttributeRelationConfigs
                .Where(x => x.CanRandom && x.Gender == "Female").ToList();
            //不参与随机的配置仅用于确保pre属性配置正确使用。
            var temp = dungeonInteractBubbleConfigs.TalkAttributeRelationConfigs
                .Where(x => !x.CanRandom).ToList();
            //将目前的config转换为便于搜索的数据结构。
            VerifySituationDic.Clear();
            // Each key joins Gender, Personality and State with underscores. For example, a Female
            // config with Personality Calm and State Tired under situation X adds
            // Female_Calm_Tired to X's set, and repeats collapse in the HashSet.
            foreach (var talkAttributeRelationConfig in temp)
            {
                var sb = new System.Text.StringBuilder();
                sb.Append(talkAttributeRelationConfig.Gender);
                sb.Append('_');
                sb.Append(talkAttributeRelationConfig.Personality);
                sb.Append("_");
                sb.Append(talkAttributeRelationConfig.State);
                if (!VerifySituationDic.ContainsKey(talkAttributeRelationConfig.Situation))
                {
                    VerifySituationDic[talkAttributeRelationConfig.Situation] = new HashSet<string>();
                }

                VerifySituationDic[talkAttributeRelationConfig.Situation].Add(sb.ToString());
            }
        }

        /// <summary>
        /// Returns false with a null config for a null or empty id, or for an id missing from the
        /// dictionary. The empty check also keeps a null key away from TryGetValue, which would
        /// throw on it.
        /// </summary>
        public bool GetDungeonLevelConfig(string levelId, out DungeonLevelConfig dungeonLevelConfig)
        {
            if (string.IsNullOrEmpty(levelId))
            {
                dungeonLevelConfig = null;
                return false;
            }

            dungeonLevelConfig = null;
            if (!_dungeonLevelConfigDict.TryGetValue(levelId, out var value))
            {
                return false;
            }

            dungeonLevelConfig = value;
            return true;
        }
        /// <summary>
        /// Same contract as GetDungeonLevelConfig, over the location dictionary.
        /// </summary>
        public bool GetDungeonLocationConfig(string locationId, out DungeonLocationConfig dungeonLocationConfig)
        {
            if (string.IsNullOrEmpty(locationId))
            {
                dungeonLocationConfig = null;
                return false;
            }

            dungeonLocationConfig = null;
            if (!_dungeonLocationConfigs.TryGetValue(locationId, out var value))
            {
                return false;
            }

            dungeonLocationConfig = value;
            return true;
        }
        /// <summary>
        /// Linear scan comparing eventId with ==, returning the first match or null. It reads the
        /// serialized array directly, so it does not depend on InitDatabase.
        /// </summary>
        public DungeonEventBase GetDungeonEvent(string eventId)
        {
            foreach (var dungeonEvent in dungeonEvents)
            {
                if (dungeonEvent.eventId == eventId)
                {
                    return dungeonEvent;
                }
            }

            return null;
        }
        /// <summary>
        /// Returns the first entry whose Location string equals the argument, or null when none
        /// does.
        /// </summary>
        public DungeonEventLocation GetDungeonEventLocation(string locationTheDungeonBelongTo)
        {
            foreach (var dungeonEventLocation in dungeonEventLocations)
            {
                if (dungeonEventLocation.Location == locationTheDungeonBelongTo)
                {
                    return dungeonEventLocation;
                }
            }

            return null;
        }

        #region 供Npc判定

        /// <summary>
        /// Picks one randomizable config of the requested gender and copies its Personality, State
        /// and Situation to the outputs. It depends on InitDatabase having built the gender lists.
        /// </summary>
        public void SetRandomNpcTalkAtrribute(bool isMan, out string personality, out string state, out string situation)
        {
            TalkAttributeRelationConfig selectedTalkAttriRelConfig = null;
            selectedTalkAttriRelConfig =
                (isMan
                    ? talkAttriRelations_canRandom_Male
                    : talkAttriRelations_canRandom_Female).RandomElement();
            personality = selectedTalkAttriRelConfig.Personality;
            state = selectedTalkAttriRelConfig.State;
            situation = selectedTalkAttriRelConfig.Situation;
        }

        /// <summary>
        /// Maps a situation to the set of Gender_Personality_State keys taken from the non-random
        /// configs in InitDatabase.
        /// </summary>
        private Dictionary<string, HashSet<string>> VerifySituationDic = new();

        /// <summary>
        /// 判断指定Situation下有无前置属性：Gender_Personality_State
        /// </summary>
        public bool CheckSituationAttriValid(string situation, string preAttribute)
        {
            // True only when the situation has an entry and its set holds preAttribute in exactly
            // the underscore-joined form; otherwise false.
            if (VerifySituationDic == null) return false;
            if (VerifySituationDic.ContainsKey(situation) && VerifySituationDic[situation].Contains(preAttribute))
            {
                return true;
            }

            return false;
        }

        #endregion
    }
}
