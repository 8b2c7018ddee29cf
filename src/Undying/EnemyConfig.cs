/*
 * Holds enemy tuning values: two tables that map a hurt value to a hurt level and give per-level
 * movement and animation speeds, along with corpse timing, sound call range and intensity, and a
 * blind search range. HurtTranslationInfo searches its cells linearly in array order, by level, by
 * value range or by title.
 */
using System;
using SF;
using UnityEngine;
using UnityEngine.Serialization;

namespace Undying
{
    [CreateAssetMenu(menuName = "Conf/EnemyConfig")]
    public class EnemyConfig : ScriptableObject
    {
        public HurtTranslationInfo _info;
        //停顿归正的区间
        public HurtTranslationInfo _stopInfo;

        [Serializable]
        public class HurtTranslationInfoCell
        {
            public string _title;
            public int _level;
            public Vector2 _hurtLevelRange;
            
            public float _moveVelo;
            public float _moveTime;

            public float _hurtAnimSpeed;
            public float _hurtBackAnimSpeed;         
        }
        [Serializable]
        public class HurtTranslationInfo
        {
            [HeaderAttribute("按照hurtLevel低——高排列")]
            public HurtTranslationInfoCell[] _cells;

            /// <summary>
            /// Returns the first cell whose _level equals hurtLevel, or null when none matches.
            /// </summary>
            public HurtTranslationInfoCell GetCellByLevel(int hurtLevel)
            {
                foreach (var c in _cells)
                {
                    if (c._level == hurtLevel)
                    {
                        return c;
                    }
                }

                return null;
            }
            
            //剩余多少血的映射
            public int GetHurtLevel(int hurtValue)
            {
                //当血量为998时，间隔之间判断
                if (hurtValue > 998) hurtValue = 998;
                // Values above 998 are clamped first, so 1200 is looked up as 998; the first cell
                // whose range holds the value wins, and -1 means that no range matched.
                foreach (var c in _cells)
                {
                    if (SUtils.CheckValueInRange(hurtValue, c._hurtLevelRange))
                    {
                        return c._level;
                    }
                }

                return -1;
            }

            public HurtTranslationInfoCell GetCell(string title)
            {
                foreach (var c in _cells)
                {
                    if (c._title == title)
                    {
                        return c;
                    }
                }
                // A missing title logs an error and falls back to the first cell, so an empty
                // _cells throws an IndexOutOfRangeException here.
                Debug.LogError("未找到名字为" + title + "的Cell");
                return _cells[0];
            }
        }

        public float _corpseDisappearMinute;

        /// <summary>
        /// These obsolete fields stay serialized, and any code that reads them gets a compiler
        /// warning.
        /// </summary>
        [Obsolete]
        public float damageDelta;
        [Obsolete]
        public float maxDamageMultiplier = 10;
        [Obsolete]
        public float hpDelta;
        [Obsolete]
        public float maxHpMultiplier = 10;

        [HeaderAttribute("Call Team")]
        public float _soundRange=5;
        public float _soundIntensity=70;
        
        [HeaderAttribute("Blind")]
        public float _blind_searchRange=1;
    }
}
