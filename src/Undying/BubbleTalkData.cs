using UnityEngine;

namespace Undying
{
    /// <summary>
    /// A row of the bubble talk table, found by its trigger type: when a bubble talk may start
    /// and how it shows. The cells are kept as text, as the table has them; "-1" or a blank
    /// cell turns its condition off.
    /// </summary>
    [CreateAssetMenu(menuName = "Data/BubbleTalkData")]
    public class BubbleTalkData : IGameData
    {
        public string _triggerType;
        public string _globalPriority;
        public string _ignoreGlobalCD;
        public string _innerCd;
        public string _stayTime;
        public string _taskId;
        public string _anlingStage;
        public string _anlingMad;
        public string _atHome;
        public string _inDoor;
        public string _inBattle;
        public string _dying;
        public string _highPressure;
        public string _convOver;
        public string _cantTalkCodyHide;
        public string _branch_Intimate;
        public string _branch_MainPlayer;

        public override string GetId()
        {
            return _triggerType;
        }
    }
}
