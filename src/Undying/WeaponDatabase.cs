using UnityEngine;

namespace Undying
{
    public class WeaponDatabase : ScriptableObject
    {
    }
}
