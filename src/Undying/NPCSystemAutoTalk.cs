/*
 * Maps an NPC talk group to an integer priority. For self-initiated random talk, the NPC's
 * relation also decides the value. The levels are: self-talk 0 to 2 by relation, player-related
 * groups 3, emoji groups 4, and reactions to actions 5 to 11. Controlled3 uses the fight level 9.
 * Any talk group without a case falls through to the player-talk level 3, so adding a new group
 * without a case silently gets that value.
 */
using UnityEngine;

namespace Undying
{
    public static class NPCSystemAutoTalk
    {
        const string TAG = nameof(NPCSystemAutoTalk);
        

        
        /// <summary>
        /// Self-talk levels rise with hostility: friendly 0, warning 1, hostile 2.
        /// </summary>
        private const int pri_talkSelf_friendly = 0;
        private const int pri_talkSelf_warning  = 1;
        private const int pri_talkSelf_hostile  = 2;
        private const int pri_talkPlayer        = 3;
        
        /// <summary>
        /// Action levels run 5 to 11. Value 4 is left free for the emoji groups, which use it as a
        /// literal.
        /// </summary>
        private const int pri_action_stolen          = 5;
        private const int pri_action_beThreated      = 6;
        private const int pri_action_linkFriendBeAtk = 7;
        private const int pri_action_enterExit       = 8;
        private const int pri_action_fight           = 9;
        private const int pri_action_escape          = 10;
        private const int pri_action_hurt            = 11;
        
        public static int GetPriority(int relation, NPCTalkGroup talkGroup)
        {
            switch (talkGroup)
            {
                // 自发对话
                case NPCTalkGroup.TalkSelf_Random:
                    // relation is matched against TalkState_TalkSelf constants. A value matching
                    // none of the three gets the hostile level 2, the same as Hostility.
                    switch (relation)
                    {
                        case TalkState_TalkSelf.Friendly:
                            return pri_talkSelf_friendly;
                        case TalkState_TalkSelf.Warning:
                            return pri_talkSelf_warning;
                        case TalkState_TalkSelf.Hostility:
                            return pri_talkSelf_hostile;
                        default:
                            return pri_talkSelf_hostile;
                    }
                // 被玩家动作 对话
                case NPCTalkGroup.Controlled2:
                    return pri_talkPlayer;
                case NPCTalkGroup.Controlled3:
                    // Controlled3 maps to the fight level 9, while the other Controlled groups get
                    // the player-talk level 3.
                    return pri_action_fight;
                case NPCTalkGroup.Controlled5:
                    return pri_talkPlayer;
                case NPCTalkGroup.Controlled6:
                    return pri_talkPlayer;
                // NPC表情对话
                case NPCTalkGroup.NpcEmoji24:
                case NPCTalkGroup.NpcEmoji25:
                case NPCTalkGroup.NpcEmoji26:
                    // The literal 4 sits between player talk (3) and the lowest action reaction
                    // (5).
                    return 4;
                // NPC通用交互
                case NPCTalkGroup.NPC7:
                case NPCTalkGroup.NPC8:
                case NPCTalkGroup.NPC9:
                case NPCTalkGroup.NPC10:
                case NPCTalkGroup.NPC11:
                    return pri_action_beThreated;
                case NPCTalkGroup.NPC12:
                    return pri_action_hurt;
                case NPCTalkGroup.NPC13:
                    return pri_action_stolen;
                case NPCTalkGroup.NPC14:
                    return pri_action_linkFriendBeAtk;
                case NPCTalkGroup.NPC15:
                    // NPC15, NPC16 and NPC18 all share the enterExit level 8.
                    return pri_action_enterExit;
                case NPCTalkGroup.NPC16:
                case NPCTalkGroup.NPC18:
                    return pri_action_enterExit;
                case NPCTalkGroup.NPC17:
                    return pri_action_escape;
            }
            // This fallback applies to every talk group not listed above, giving it 3.
            return pri_talkPlayer;
        }
    }
}
