/*
 * Indoor provider whose GetIsInDoor returns false on every call, without inspecting scene state.
 */
using Sirenix.OdinInspector;
using Undying.Service;
using Undying.Weather;
using UnityEngine;
namespace Undying
{
    public class NormalLevelInDoorProvider : InDoorProviderBase
    {
        public override bool GetIsInDoor()
        {
            return false;
        }
    }
}
