/*
 * In-door provider whose GetIsInDoor always returns false, so its level never counts as indoors.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Undying
{
    public class DungeonLevelInDoorProvider : InDoorProviderBase
    {
        public override bool GetIsInDoor()
        {
            return false;
        }
    }
}
