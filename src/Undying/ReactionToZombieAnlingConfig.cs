/*
 * Groups five read-only talk groups for an NPC's reactions (escape, alert, attack, scared and
 * worry), plus a component that carries a role sprite.
 */
using UnityEngine;

namespace Undying
{
    [System.Serializable]
    public class ReactionToZombieAnlingConfig
    {
        [SerializeField] private NPCData_TalkGroup escapeTalkGroup;
        [SerializeField] private NPCData_TalkGroup alertTalkGroup;
        [SerializeField] private NPCData_TalkGroup attackTalkGroup;
        [SerializeField] private NPCData_TalkGroup scaredTalkGroup;
        [SerializeField] private NPCData_TalkGroup worryTalkGroup;

        public NPCData_TalkGroup EscapeTalkGroup => escapeTalkGroup;
        public NPCData_TalkGroup AlertTalkGroup => alertTalkGroup;

        public NPCData_TalkGroup AttackTalkGroup => attackTalkGroup;
        public NPCData_TalkGroup ScaredTalkGroup => scaredTalkGroup;
        public NPCData_TalkGroup WorryTalkGroup => worryTalkGroup;
    }

    /// <summary>
    /// NpcGeneratorBehaviour reads RoleSprite from this component on the model and sets it on the
    /// spawned controller.
    /// </summary>
    public class RoleSpriteConfig : MonoBehaviour
    {
        [SerializeField] private Sprite roleSprite;
        public Sprite RoleSprite => roleSprite;
    }
}
