/*
 * Addressables-backed database of NPC talk group data, created from the editor menu.
 */
namespace Undying
{
    [UnityEngine.CreateAssetMenu(menuName = "Undying/NPC/TalkGroupDatabase")]
    public class TalkGroupDatabase : GameDatabaseAddressables<NPCData_TalkGroup>
    {
        
    }
    
}
