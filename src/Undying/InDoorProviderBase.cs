/*
 * Abstract base component whose subclasses answer GetIsInDoor for their level.
 */
using UnityEngine;

namespace Undying
{
    public abstract class InDoorProviderBase : MonoBehaviour
    {
        public abstract bool GetIsInDoor();
    }
}
