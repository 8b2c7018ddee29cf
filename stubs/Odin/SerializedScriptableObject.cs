// Stand-in for Odin's SerializedScriptableObject: a ScriptableObject whose [OdinSerialize] members Odin would store.
using UnityEngine;

namespace Sirenix.OdinInspector
{
    public abstract class SerializedScriptableObject : ScriptableObject
    {
    }
}
