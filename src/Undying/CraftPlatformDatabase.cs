using UnityEngine;

namespace Undying
{
    public class CraftPlatformDatabase : ScriptableObject
    {
    }
}
