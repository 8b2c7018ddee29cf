/*
 * Abstract ScriptableObject base for random events that subclasses trigger and describe with a
 * message.
 */
using UnityEngine;

namespace Undying.World
{
    public abstract class RandomEventBase:ScriptableObject
    {
        public string description;
        public abstract void OnEvenHappen();
        public abstract string GetMessage();
    }
}
