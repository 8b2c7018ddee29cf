/*
 * Holds the per-location dungeon event data: the location id, an escape-failure multiplier, five
 * value ranges and two weighted lists for gambles. Write-only string properties accept tabular
 * text and parse it, "x,y" into a Vector2 range and "name,weight;name,weight" into weighted
 * entries. GetEventRangeByType and the Get methods return the parsed data to callers.
 */
using System;
using System.Globalization;
using Undying.World;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Undying
{
    [Serializable]
    public class DungeonEventLocation
    {
        [SerializeField]
        private string location;
        [SerializeField]
        private float escFailRateMultiplier;

        [SerializeField]
        private UnityEngine.Vector2 aidValue;
        [SerializeField]
        private UnityEngine.Vector2 raidValueWeapon;
        [SerializeField]
        private UnityEngine.Vector2 raidValueFood;
        [SerializeField]
        private UnityEngine.Vector2 raidValueRes;
        [SerializeField]
        private Vector2 raidValueMed;

        [SerializeField]
        private WeightedList<GambleDifficultyType> gambleDifficultyWeights;
        [SerializeField]
        private WeightedList<string> gambleItemWeights;

        public string Location
        {
            get => location;
            set => location = value;
        }

        public float EscFailRateMultiplier
        {
            get => escFailRateMultiplier;
            set => escFailRateMultiplier = value;
        }

        /// <summary>
        /// Text is "x,y"; e.g. "1.5,3" stores (1.5, 3). The same format applies to the four raid
        /// setters below.
        /// </summary>
        public string AidValue
        {
            set => aidValue = ConvertToVector2(value);
        }

        public string RaidValueWeapon
        {
            set => raidValueWeapon = ConvertToVector2(value);
        }

        public string RaidValueFood
        {
            set => raidValueFood = ConvertToVector2(value);
        }

        public string RaidValueRes
        {
            set => raidValueRes = ConvertToVector2(value);
        }

        public string RaidValueMed
        {
            set => raidValueMed = ConvertToVector2(value);
        }

        /// <summary>
        /// Entries are separated by ';' and fields by ','. The name must match a
        /// GambleDifficultyType member exactly, and the weight must be an int; e.g. "Easy,3;Hard,1"
        /// adds two entries with weights 3 and 1. Entries are appended, so setting this twice
        /// accumulates. An empty entry, such as one from a trailing ';', makes Enum.Parse throw.
        /// </summary>
        public string GambleDifficultyWeights
        {
            set
            {
                var strings = value.Split(';');
                foreach (string s in strings)
                {
                    var items = s.Split(',');
                    // Created on the first parsed entry. Because Split always returns at least one
                    // element, any assignment reaches this point.
                    if (gambleDifficultyWeights == null)
                    {
                        gambleDifficultyWeights = new WeightedList<GambleDifficultyType>();
                    }

                    GambleDifficultyType type = (GambleDifficultyType)Enum.Parse(typeof(GambleDifficultyType), items[0]);
                    gambleDifficultyWeights.Add(new WeightedValue<GambleDifficultyType>
                    {
                        value = type,
                        weight = int.Parse(items[1])
                    });
                }
            }
        }

        /// <summary>
        /// Same format as GambleDifficultyWeights, but the first field is kept as a plain string;
        /// e.g. "x,5" adds x with weight 5.
        /// </summary>
        public string GambleItemWeights
        {
            set
            {
                var strings = value.Split(';');
                foreach (string s in strings)
                {
                    var items = s.Split(',');
                    if (gambleItemWeights == null)
                    {
                        gambleItemWeights = new WeightedList<string>();
                    }

                    gambleItemWeights.Add(new WeightedValue<string>
                    {
                        value = items[0],
                        weight = int.Parse(items[1])
                    });
                }
            }
        }

        public WeightedList<GambleDifficultyType> GetGambleDifficultyWeights()
        {
            return gambleDifficultyWeights;
        }
        
        public WeightedList<string> GetGambleItemWeights()
        {
            return gambleItemWeights;
        }

        /// <summary>
        /// Needs at least two comma-separated numbers, and any extra fields are ignored. A single
        /// field throws IndexOutOfRangeException, and non-numeric text throws FormatException.
        /// </summary>
        Vector2 ConvertToVector2(string value)
        {
            var strings = value.Split(',');
            // Parsed with the invariant culture, so '.' is the decimal separator on any machine.
            return new Vector2(float.Parse(strings[0], CultureInfo.InvariantCulture), float.Parse(strings[1], CultureInfo.InvariantCulture));
        }
        
        /// <summary>
        /// Maps each range type to its field; a value outside the enum throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public UnityEngine.Vector2 GetEventRangeByType(EventRangeType eventRangeType)
        {
            switch (eventRangeType)
            {
                case EventRangeType.Aid:
                    return aidValue;
                case EventRangeType.RaidWeapon:
                    return raidValueWeapon;
                case EventRangeType.RaidFood:
                    return raidValueFood;
                case EventRangeType.RaidRes:
                    return raidValueRes;
                case EventRangeType.RaidMed:
                    return raidValueMed;
                default:
                    throw new ArgumentOutOfRangeException(nameof(eventRangeType), eventRangeType, null);
            }
        }

        public enum EventRangeType
        {
            Aid,
            RaidWeapon,
            RaidFood,
            RaidRes,
            RaidMed,
        }

        /// <summary>
        /// Member names here are the exact strings the GambleDifficultyWeights setter accepts.
        /// </summary>
        public enum GambleDifficultyType
        {
            Easy,
            Normal,
            Hard,
            Expert,
        }

    }
}
