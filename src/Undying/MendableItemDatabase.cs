using UnityEngine;

namespace Undying
{
    public class MendableItemDatabase : ScriptableObject
    {
    }
}
