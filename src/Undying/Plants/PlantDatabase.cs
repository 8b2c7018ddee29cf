using UnityEngine;

namespace Undying.Plants
{
    public class PlantDatabase : ScriptableObject
    {
    }
}
