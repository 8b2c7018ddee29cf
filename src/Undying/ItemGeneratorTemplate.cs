/*
 * Asset that describes item generation. Each cell pairs a base item type and weight with weighted
 * rarities, and a level item value defaults to 1000. The static helpers build rarity cells in
 * code.
 */
using UnityEngine;
using Undying.Item;
namespace Undying
{
    [CreateAssetMenu(menuName = "Conf/ItemGeneratorTemplate")]
    public class ItemGeneratorTemplate:ScriptableObject
    {
        [System.Serializable]
        public class ItemGeneratorTemplateCell
        {
            public BaseType _itemType;
            public float _weight = 0;
            public RarityCell[] _rarityCells;
        }

        [System.Serializable]
        public class RarityCell
        {
            public int _rarity;
            public float _weight;
        }

        public ItemGeneratorTemplateCell[] _cells;
        public float _levelItemValue = 1000;

        public static void AddRarityCells(ItemGeneratorTemplateCell target,params RarityCell[] rarities)
        {
            // Replaces any existing rarity array with the given arguments instead of appending to
            // it.
            target._rarityCells = rarities;
        }

        public static RarityCell CreateRarityCell(int rarity, float weight)
        {
            return new RarityCell
            {
                _rarity = rarity,
                _weight = weight
            };
        }
    }
}
