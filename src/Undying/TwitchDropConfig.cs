/*
 * Maps benefit ids to the items they grant, stored in a ScriptableObject. GetTwitchDropByBenefitId
 * scans the array in order and returns the first entry with a matching id, or null when none
 * matches.
 */
using System.Collections.Generic;
using System.Linq;
using Undying.Item;
using UnityEngine;

namespace Undying
{
    [CreateAssetMenu(menuName = "Conf/TwitchDropConfig")]
    public class TwitchDropConfig : ScriptableObject
    {
        [SerializeField]
        private TwitchDrop[] _twitchDrops;

        public TwitchDrop GetTwitchDropByBenefitId(string benefitId)
        {
            for (int i = 0; i < _twitchDrops.Length; i++)
            {
                if (_twitchDrops[i].BenefitId == benefitId)
                {
                    return _twitchDrops[i];
                }
            }

            return null;
        }
    }

    [System.Serializable]
    public class TwitchDrop
    {
        [SerializeField]
        private string benefitId;
        [SerializeField]
        private BenefitItems[] items;

        public string BenefitId => benefitId;
        public BenefitItems[] Items => items;
    }

    [System.Serializable]
    public class BenefitItems
    {
        public string ItemId;
        /// <summary>
        /// Inspector sliders limit Count and Endurance to 0..100.
        /// </summary>
        [Range(0, 100)]
        public int Count = 0;
        [Range(0, 100)]
        public float Endurance = 0;


        /// <summary>
        /// Builds the names of the ItemIds enum as a new list on every read.
        /// </summary>
        private List<string> ItemIds => System.Enum.GetNames(typeof(ItemIds)).ToList();
    }
}
