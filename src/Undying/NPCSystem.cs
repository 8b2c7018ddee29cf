/*
 * A thin facade over one NPCSystemCore, with each public method forwarding to the core, which
 * holds the NPC state. A static instance property holds the shared facade. Inited is true only
 * when that instance exists and its core reports that it is initialized. GetNPC_RTDData is the
 * only method with logic of its own: it returns the save data from an NPC's proxy, or null when
 * the core has no proxy for that id.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Undying
{
    public class NPCSystem
    {
        /// <summary>
        /// The extra data sent with an NPC event to its handler; an event that needs none sends
        /// an empty one.
        /// </summary>
        public class NPCEventParams
        {
        }

        /// <summary>
        /// Checking instance first lets callers test readiness before any NPCSystem has been
        /// assigned, without a null reference.
        /// </summary>
        public static bool Inited => instance != null && instance._core.Inited;
        /// <summary>
        /// The constructor does not assign this property, so it stays null until something outside
        /// sets it.
        /// </summary>
        public static NPCSystem instance { get; set; }
        
        private NPCSystemCore _core;
        
        public NPCSystem()
        {
            _core = new NPCSystemCore();
        }
        
        // Scene SetUp
        public void InitSceneContext()
        {
            _core.InitSceneContext();
        }
        
        public void CallNPCEvent(NPCEvents ev, string npcId)
        {
            // Events raised through this method always carry a fresh, empty parameter object.
            _core.HandleNPCEvents(ev, npcId, new NPCEventParams());
        }
        
        // Scene Context
        public NPCSystemCore.NPCSystemSceneContext GetNPCSystemSceneContext()
        {
            return _core.GetCurrentNPCSystemSceneContext();
        }
        public NPCController GetNPCController(string npcId)
        {
            return _core.GetNPCController(npcId);
        }
        public List<NPCSystemCore.NPCSystemProxy> GetNPCSystemProxies()
        {
            return _core.GetProxies();
        }
        public NPCSystemCore.NPCSystemProxy GetNpcSystemProxy(string _npcId)
        {
            return _core.GetNPCSystemProxy(_npcId);
        }
        public NPCActor GetNPC_RTDData(string npcId)
        {
            NPCSystemCore.NPCSystemProxy npcSystemProxy = _core.GetNPCSystemProxy(npcId);
            // A missing proxy yields null rather than an exception, so callers must null-check the
            // result.
            if (npcSystemProxy != null)
                return npcSystemProxy._npcSave;

            return null;
        }
        
        public void InitGlobalNPC()
        {
            _core.InitGlobalNPC();
        }
        
        public void InitSceneNPC()
        {
            _core.InitSceneNPC();
        }

        public void ClearSystemCore()
        {
            _core.ResetNPCSystemCore();
        }
        
        public void UpdateNPCSceneState()
        {
            _core.UpdateNPCSystemCore(false);
        }
    }
}
