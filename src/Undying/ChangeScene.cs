/*
 * Behavior-tree action that sends play to another scene in a single tick. It reads the target
 * scene and spawn point from shared strings and passes them, with the current level id, to the
 * level service.
 */
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using UnityAtomsCustom;
using Undying.EventBus;
using Undying.Service;
using BehaviorDesigner.Runtime;

namespace Undying
{
    [TaskCategory("Undying/Scene")]
    public class ChangeScene : Action
    {
        public SharedString sceneId;
        public SharedString targetSpawnPointId;
        public override TaskStatus OnUpdate()
        {
            // Double-quote characters are stripped, so a value typed as "\"Lab\"" becomes Lab. A
            // null value becomes an empty string.
            string _sceneId = sceneId.Value!=null?sceneId.Value.Replace("\"", ""):"";
            string _targetSpawnPointId = targetSpawnPointId.Value != null ? targetSpawnPointId.Value.Replace("\"", "") : "";
            // The departure spawn point is always the fixed name SpawnPoint_1.
            LevelService.GotoLevelFromSameLocation(LevelService.GetCurrentLevelId(),"SpawnPoint_1",_sceneId, _targetSpawnPointId);
            return TaskStatus.Success;
        }
    }
}
