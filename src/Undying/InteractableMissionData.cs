/*
 * Serializable data asset, created from the editor's asset menu, that describes an interactable
 * mission. It holds the owner NPC, a required item and count, friendship changes on success or
 * failure, a linked task, and talk ids.
 */
using UnityEngine;

namespace Undying
{
    [System.Serializable]
    [CreateAssetMenu(menuName = "Data/IteractableMissionData")]
    public class InteractableMissionData : IGameData
    {
        [Header("Misson Base")]
        public string _missionId;
        public string _npcId;
        [Header("Item Require")]
        public string _requireItemId;
        public int _requireItemCount;
        [Header("FriendShip Change")]
        public int _successMissionFriendly;
        public int _failMissionFriendly;
        [Header("Relevant Task")]
        public string _taskId;
        [Header("Talk")]
        public string _talkSelfId;
        [Tooltip("In Group Index : 0 = Cant Trade,1 = Can Trade")]
        public string _dialogTalkId;

        /// <summary>
        /// Returns _missionId, so that field serves as this asset's id.
        /// </summary>
        public override string GetId()
        {
            return _missionId;
        }
    }
}
