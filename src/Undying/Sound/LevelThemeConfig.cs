/*
 * A ScriptableObject asset that maps level ids to audio settings. The theme and ambient tables
 * give each level an FMOD event path, and the theme table also gives day and night progress
 * values. Two footstep tables give a per-level footstep event for each character. The serialized
 * lists are edited as data, InitDic turns them into lookup dictionaries, and the getters read
 * those dictionaries. InitDic must run before the theme, ambient and progress getters, because
 * they read their dictionaries without a null check.
 */
using System.Collections.Generic;
using FMOD;
using UnityEngine;

namespace Undying.Sound
{
    [CreateAssetMenu(menuName = "Conf/LevelThemeConfigTable")]
    public class LevelThemeConfig : ScriptableObject
    {
        private Dictionary<string, LevelThemeConfigPair> levelThemeConfigDic;
        private Dictionary<string, LevelThemeConfigPair> levelAmbientConfigDic;
        [SerializeField]public List<LevelThemeConfigPair> themeTable = new();
        [SerializeField]public List<LevelThemeConfigPair> ambientTable = new();
        [SerializeField]public List<LevelGroundStep> anlingStepTable = new();
        [SerializeField]public List<LevelGroundStep> codyStepTable = new();
        private Dictionary<string, LevelGroundStep> dic_groundStep_anling;
        private Dictionary<string, LevelGroundStep> dic_groundStep_cody;

        public void InitDic()
        {
            // Each dictionary is rebuilt only while it is null or empty, so edits to a table after
            // the first fill are not picked up. An empty table leaves an empty dictionary that is
            // rebuilt on every call.
            if (levelThemeConfigDic == null || levelThemeConfigDic.Count == 0)
            {
                levelThemeConfigDic = new Dictionary<string, LevelThemeConfigPair>();
                // Add throws on a duplicate or null levelId, so each id may appear at most once
                // per table.
                for (var i = 0; i < themeTable.Count; i++) levelThemeConfigDic.Add(themeTable[i].levelId, themeTable[i]);
            }

            if (levelAmbientConfigDic == null || levelAmbientConfigDic.Count == 0)
            {
                levelAmbientConfigDic = new Dictionary<string, LevelThemeConfigPair>();
                for (var i = 0; i < ambientTable.Count; i++) levelAmbientConfigDic.Add(ambientTable[i].levelId, ambientTable[i]);
            }

            // The footstep dictionaries follow the same rules but are keyed by _levelId.
            if (dic_groundStep_anling == null || dic_groundStep_anling.Count == 0)
            {
                dic_groundStep_anling = new Dictionary<string, LevelGroundStep>();
                for (var i = 0; i < anlingStepTable.Count; i++)
                {
                    var element = anlingStepTable[i];
                    dic_groundStep_anling.Add(element._levelId, element);
                }
            }

            if (dic_groundStep_cody == null || dic_groundStep_cody.Count == 0)
            {
                dic_groundStep_cody = new Dictionary<string, LevelGroundStep>();
                for (var i = 0; i < codyStepTable.Count; i++)
                {
                    var element = codyStepTable[i];
                    dic_groundStep_cody.Add(element._levelId, element);
                }
            }
        }


        public string GetThemeEventPath(string lvId)
        {
            // Returns null for a level with no theme entry; the ambient lookup below behaves the
            // same way.
            if (levelThemeConfigDic.TryGetValue(lvId, out var themePair)) return themePair.audioEventPath;
            return null;
        }

        public string GetAmbientEventPath(string lvId)
        {
            if (levelAmbientConfigDic.TryGetValue(lvId, out var themePair)) return themePair.audioEventPath;
            return null;
        }

        public float GetLevelDayProgress(string lvId)
        {
            // A missing level gives 0, not the entry defaults of 1 for day and 3 for night.
            if (levelThemeConfigDic.TryGetValue(lvId, out var themePair)) return themePair.progressDay;
            return 0;
        }

        public float GetLevelNightProgress(string lvId)
        {
            if (levelThemeConfigDic.TryGetValue(lvId, out var themePair)) return themePair.progressNight;
            return 0;
        }

        public string GetGroundTypeAnling(string lvId)
        {
            // Unlike the other getters, these check for null, so before InitDic or for an unknown
            // level they fall back to the fixed footstep event.
            if (dic_groundStep_anling != null && dic_groundStep_anling.TryGetValue(lvId, out var itemPair)) return itemPair._soundEventId;
            return "event:/SFXV2/Environment/FootStep/FootStep_City";
        }

        public string GetGroundTypeCody(string lvId)
        {
            if (dic_groundStep_cody != null && dic_groundStep_cody.TryGetValue(lvId, out var itemPair)) return itemPair._soundEventId;
            return "event:/SFXV2/Environment/FootStep/FootStep_City";
        }

        [System.Serializable]
        public class LevelThemeConfigPair
        {
            public string levelId;
            public string audioEventPath;
            public bool isTheme = true;
            /// <summary>
            /// These defaults apply to newly added table entries only.
            /// </summary>
            public float progressDay = 1;
            public float progressNight = 3;
        }

        [System.Serializable]
        public class LevelGroundStep
        {
            public string _levelId;
            public string _soundEventId;
        }

        public enum GroundType
        {
            City  = 0,
            Indoor = 1,
            Lawn = 2,
        }
    }
}
