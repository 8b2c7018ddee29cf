/*
 * Plays an NPC's reload animation once enough shots have been counted in reloadCounter, then waits
 * for the clip to finish. OnStart decides whether to reload and resets the counter; OnUpdate
 * returns Success at once when the reload was skipped.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using Object = System.Object;

namespace Undying {
    public class WeaponReloadAction : BehaviorDesigner.Runtime.Tasks.Action
    {
        public SharedInt reloadCounter;

        private NPCController _npcController;
        private bool _exit;
        private bool _firstUpdateOccured;
        
        
        public override void OnAwake()
        {
            _npcController = GetComponent<NPCController>();
        }

        public override void OnStart()
        {
            base.OnStart();
            _firstUpdateOccured = false;
            _exit = false;
            if (_npcController == null || _npcController.CurrentWeapon == null)
            {
                _exit = true;
                return;
            }
            
            int reloadCount = 7; // 手枪默认
            var weaponId = _npcController.WeaponId;
            switch (weaponId)
            {
                case "Range_Handgun_T01":
                    reloadCount = 7;
                    break;
                case "Range_Shotgun_T01":
                    reloadCount = 2;
                    break;
            }

            // Below the threshold no reload happens: a shotgun with a counter of 1 skips, while 2
            // or more reloads and resets the counter to 0.
            if (reloadCounter.Value < reloadCount)
            {
                _exit = true;
                return;
            }
            
            _npcController.AnimaController.CrossFade("reload", 0.1f);
            reloadCounter.Value = 0;
        }

        public override TaskStatus OnUpdate()
        {
            if (_exit)
                return TaskStatus.Success;

            // The first tick returns Running so the crossfade has taken effect before the state is
            // read. Without it, the clip playing before the reload could already show a
            // normalizedTime of 1 or more and end the task early.
            if (!_firstUpdateOccured)
            {
                _firstUpdateOccured = true;
                return TaskStatus.Running;
            }

            if (_npcController.AnimaController.IsInTransition(0))
                return TaskStatus.Running;

            // Finishes once layer 0 has played the reload state through at least one full length.
            if (_npcController.AnimaController.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f)
                return TaskStatus.Success;
            
            return TaskStatus.Running;
        }
    }
}
