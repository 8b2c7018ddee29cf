/*
 * A creatable asset that holds NPCTemplate entries through GameDatabase and adds no members.
 */
using Undying.GameData;
using UnityEngine;

namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/NPC/NpcTemplateDatabase")]
    public class NpcTemplateDatabase : GameDatabase<NPCTemplate> { }
}
