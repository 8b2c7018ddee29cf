/*
 * Mission task that turns an NPC toward the main player, sets or clears its auto-talk disable
 * flag, drops its current talk, and leaves it interactable only when auto-talk stays enabled.
 */
using BehaviorDesigner.Runtime.Tasks;

namespace Undying
{
    [TaskCategory("Mission")]
    public class BHMA_DisableNpcAutoTalk : BHMA_Base
    {
        public string npcId;
        public bool _disableAutoTalk;

        public override void OnStart()
        {
            var npc = NPCSystem.instance.GetNPCController(npcId);
            npc.RequestLook(Undying.Service.CharacterService.GetMainPlayer().Entity);
            npc.NpcBlackboard._autoTalkDisableFlag = _disableAutoTalk;
            npc.NpcBlackboard.DropCurrentTalk();
            npc.SetInteractable(!_disableAutoTalk);
        }
    }
}
