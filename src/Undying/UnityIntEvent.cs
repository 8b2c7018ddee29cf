using System;
using UnityEngine.Events;

namespace Undying
{
    /// <summary>
    /// A serializable event carrying a number (the index of an option chosen, ...).
    /// </summary>
    [Serializable]
    public class UnityIntEvent : UnityEvent<int>
    {
    }
}
