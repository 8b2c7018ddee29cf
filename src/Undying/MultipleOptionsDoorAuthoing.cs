/*
 * Hands a door's target level and spawn point ids to the logic on the same GameObject. At Start it
 * writes them into a Behavior Designer tree's SceneId and TargetSpawnPointId variables and into
 * the Bolt variables LevelId and SpawnPointId, and it exposes both ids as properties.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using Bolt;

namespace Undying
{
    public class MultipleOptionsDoorAuthoing : MonoBehaviour
    {
        [SerializeField] string sceneId;
        [SerializeField] string targetSpawnPointId;

        public string LevelId => sceneId;
        public string SpawnPointId => targetSpawnPointId;

        /// <summary>
        /// Each target is written only if that component is present, so a door can carry either
        /// one, both or neither.
        /// </summary>
        void Start()
        {
            BehaviorDesigner.Runtime.BehaviorTree behaviorTree = GetComponent<BehaviorDesigner.Runtime.BehaviorTree>();

            if (behaviorTree != null)
            {
                behaviorTree.SetVariableValue("SceneId", sceneId);
                behaviorTree.SetVariableValue("TargetSpawnPointId", targetSpawnPointId);
            }


            Variables fsmVariables = GetComponent<Variables>();
            if (fsmVariables != null)
            {
                fsmVariables.declarations.Set("LevelId", sceneId);
                fsmVariables.declarations.Set("SpawnPointId", targetSpawnPointId);
            }
        }
    }
}
