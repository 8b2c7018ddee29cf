/*
 * Config asset grouping settings for six sofa play effects, each in its own serializable class:
 * localization terms for the name, description and buff, icon names, durations and per-effect
 * numbers. It holds data only.
 */
using UnityEngine;

namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/Actor/SofaPlayEffectConfigAsset")]
    public class SofaPlayEffectConfigAsset : ScriptableObject
    {
        [System.Serializable]
        public class TakeOnConfig
        {
            public string nameTerm;
            [SerializeField]
            public string term;
            [SerializeField]
            public string buffTerm;
            [SerializeField]
            public int duration;
            [SerializeField]
            public string iconName;
            /// <summary>
            /// Defaults to 0.5; this asset only stores the value.
            /// </summary>
            [SerializeField]
            public float hungerThirstyReduceRate = 0.5f;
        }

        [System.Serializable]
        public class InspirationConfig
        {
            public string nameTerm;
            [SerializeField]
            public string term;
            [SerializeField]
            public string buffTerm;
            [SerializeField]
            public string iconName;
            /// <summary>
            /// Three rates for the three questions, defaulting to 0.1, 0.2 and 0.3 of the pressure
            /// limit.
            /// </summary>
            [Header("每个问题提高的压力上限比例")]
            [SerializeField]
            public float pressureLimitRate1 = 0.1f;
            [SerializeField]
            public float pressureLimitRate2 = 0.2f;
            [SerializeField]
            public float pressureLimitRate3 = 0.3f;
            [SerializeField]
            public int duration = 24;
        }

        [System.Serializable]
        public class EnlightenmentConfig
        {
            /// <summary>
            /// Three variants, craft, survival and combat, each with its own name term, description
            /// term, buff term and icon name.
            /// </summary>
            public string craftNameTerm;
            public string survivalNameTerm;
            public string combatNameTerm;


            [SerializeField]
            public string craftTerm;
            [SerializeField]
            public string craftBuffTerm;

            [SerializeField]
            public string survivalTerm;
            [SerializeField]
            public string survivalBuffTerm;

            [SerializeField]
            public string combatTerm;
            [SerializeField]
            public string combatBuffTerm;


            [SerializeField]
            public string craftIconName;
            [SerializeField]
            public string combatIconName;
            [SerializeField]
            public string survivalIconName;


            /// <summary>
            /// Shared by all three variants: a duration of 24 and an exp of 1 by default.
            /// </summary>
            [SerializeField]
            public int duration = 24;
            [SerializeField]
            public int exp = 1;
        }

        [System.Serializable]
        public class SocializationConfig
        {
            public string nameTerm;
            [SerializeField]
            public string term;
            [SerializeField]
            public string buffTerm;
            /// <summary>
            /// Holds a per-entry discount array alongside a flat per-level rate of 0.05; this asset
            /// does not choose between them.
            /// </summary>
            [SerializeField]
            public float[] discountRate;
            [SerializeField]
            public string iconName;
            [SerializeField]
            public float discountRatePerLevel = 0.05f;
            /// <summary>
            /// These lack SerializeField but are public, so Unity serializes them anyway. The first
            /// use lasts 24 and later uses last 12 by default.
            /// </summary>
            public int firstDuration = 24;
            public int normalDuration = 12;
        }

        [System.Serializable]
        public class NavigationConfig
        {
            public string nameTerm;
            [SerializeField]
            public string term;
            [SerializeField]
            public string buffTerm;
            /// <summary>
            /// Same layout as the socialization config, with a speed increase array and a per-level
            /// rate of 0.03.
            /// </summary>
            [SerializeField]
            public float[] increasedWorldMoveSpeedRate;
            [SerializeField]
            public string iconName;
            [SerializeField]
            public float increasedWorldMoveSpeedRatePerLevel = 0.03f;
            [SerializeField]
            public int firstDuration = 24;
            [SerializeField]
            public int normalDuration = 12;
        }

        [System.Serializable]
        public class OnHeartConfig
        {
            public string nameTerm;
            [SerializeField]
            public string oneHeartTerm;
            [SerializeField]
            public string oneHeartBuffTerm;
            /// <summary>
            /// Same layout again, with a shared hp recovery array and a per-level rate of 0.01.
            /// </summary>
            [SerializeField]
            public float[] shareHpRecoverRate;
            [SerializeField]
            public string iconName;
            [SerializeField]
            public float shareHpRecoverRatePerLevel = 0.01f;

            [SerializeField]
            public int firstDuration = 24;
            [SerializeField]
            public int normalDuration = 12;
        }

        /// <summary>
        /// Inspector headers label each of the six effect sections.
        /// </summary>
        [Header("担当")]
        [SerializeField]
        public TakeOnConfig takeOnConfig;

        [Header("鼓舞")]
        [SerializeField]
        public InspirationConfig inspirationConfig;

        [Header("开窍")]
        [SerializeField]
        public EnlightenmentConfig enlightenmentConfig;

        [Header("社交")]
        [SerializeField]
        public SocializationConfig socializationConfig;

        [Header("领航")]
        [SerializeField]
        public NavigationConfig navigationConfig;

        [Header("同心")]
        [SerializeField]
        public OnHeartConfig onHeartConfig;
    }
}
