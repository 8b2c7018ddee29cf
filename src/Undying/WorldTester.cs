/*
 * Sample ScriptableObject showing how to build a world save. TestCreateWorld asks LoadSaveSystem
 * for a Normal-mode world with default settings and the NPC template database, keeping the result
 * in _world.
 */
using Undying.Save;
using Undying.World;
using UnityEngine;

namespace Undying
{
    #region 存档编辑样例
    [CreateAssetMenu(menuName = "Undying/World/WorldTester")]
    public class WorldTester : ScriptableObject
    {
        [SerializeField] private LoadSaveSystem loadSaveSystem;
        
        [SerializeField] NpcTemplateDatabase npcTemplateDatabase;

        private IWorld _world;

        private void TestCreateWorld()
        {
            _world = loadSaveSystem.CreateWorldSaveData(GameModeType.Normal,
                WorldSetting.Default,npcTemplateDatabase);
        }
    }
    #endregion
}
