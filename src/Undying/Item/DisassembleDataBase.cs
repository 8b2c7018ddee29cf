using UnityEngine;

namespace Undying.Item
{
    public abstract class DisassembleDataBase : ScriptableObject
    {
    }
}
