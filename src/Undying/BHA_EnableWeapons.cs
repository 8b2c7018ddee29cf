/*
 * A one-shot action that sets the user's equipment visibility to enableWeapon at task start, then
 * reports success on each update.
 */
using UnityEngine;
using BehaviorDesigner.Runtime.Tasks;

namespace Undying
{
    public class BHA_EnableWeapons : BHA_Base
    {
        [SerializeField]
        bool enableWeapon = true;


        TaskStatus result;

        public override void OnStart()
        {
            result = TaskStatus.Running;

            user.EquipmentVisible = enableWeapon;

           result = TaskStatus.Success; 
        }

        public override TaskStatus OnUpdate()
        {
            return result;
        }  
    }
}
