/*
 * ItemId is a serializable wrapper around an item id string that converts implicitly to string.
 * HerbalTeaConfig is an asset holding a single whole-hour count that defaults to 1.
 */
using System;
using UnityEngine;

namespace Undying
{
    [System.Serializable]
    public class ItemId
    {
        [SerializeField] private string stringItemId;
        public string StringItemId => stringItemId;

        public ItemId(string itemId)
        {
            stringItemId = itemId;
        }

        public static implicit operator string(ItemId source)
        {
            // Converting a null ItemId dereferences source and throws NullReferenceException.
            return source.StringItemId;
        }
    }
    
    [CreateAssetMenu(menuName = "Undying/Item/HerbalTeaConfig")]
    public class HerbalTeaConfig : ScriptableObject
    {
        [SerializeField] private int reduceHour = 1;
        public int ReduceHour => reduceHour;
    }
}
