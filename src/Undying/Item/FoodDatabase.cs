using UnityEngine;

namespace Undying.Item
{
    public class FoodDatabase : ScriptableObject
    {
    }
}
