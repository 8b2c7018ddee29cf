using System;

namespace UnityAtomsCustom
{
    /// <summary>
    /// The payload of the game's events that carry nothing.
    /// </summary>
    [Serializable]
    public struct Void
    {
    }
}
