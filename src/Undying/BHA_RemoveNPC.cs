/*
 * At task start, marks an NPC dead in its save data and destroys the parent GameObject of its
 * scene controller, then reports success on each update.
 */
using UnityEngine;
using BehaviorDesigner.Runtime.Tasks;

namespace Undying
{
    public class BHA_RemoveNPC : Action
    {
        [SerializeField]
        string _npcId;
        [SerializeField]
        bool _currentSceneOnly = true;

        TaskStatus result;


        public override void OnStart()
        {
            result = TaskStatus.Running;

            var npcProxy = NPCSystem.instance.GetNpcSystemProxy(_npcId);
            var npcSceneProxy = NPCSystem.instance.GetNPCSystemSceneContext().GetNPCSceneProxy(_npcId);

            // With _currentSceneOnly, the save changes only when the NPC also has a proxy in the
            // current scene; otherwise a system proxy is enough.
            bool sceneFlag = _currentSceneOnly ? (npcProxy != null && npcSceneProxy != null) : (npcProxy != null);
            
            if (sceneFlag)
            {
                npcProxy._npcSave._npcState = NPCState.Dead;
            }

            // Destruction depends only on the scene proxy and its controller, not on the save
            // check above.
            if (npcSceneProxy != null && npcSceneProxy._controller != null)
            {
                Object.Destroy(npcSceneProxy._controller.transform.parent.gameObject);                
            }

           result = TaskStatus.Success; 
        }

        public override TaskStatus OnUpdate()
        {
            return result;
        }  
    }
}
