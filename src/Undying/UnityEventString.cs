/*
 * A UnityEvent that takes a string, marked Serializable so it can be shown and wired in the Unity
 * Inspector.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Undying
{
    [System.Serializable]
    public class UnityEventString : UnityEvent<string> { }
}
