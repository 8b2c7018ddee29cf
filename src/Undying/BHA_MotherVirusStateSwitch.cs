/*
 * At task start, tells AnlingService to switch to the serialized target MotherState.
 */
using UnityEngine;
using BehaviorDesigner.Runtime.Tasks;
using Undying.Service;

namespace Undying
{
    public class BHA_MotherVirusStateSwitch : BHA_Base
    {
        [SerializeField]
        private MotherState _targetState;

        public override void OnStart()
        {
            AnlingService.ChangeState(_targetState);
        }
    }
}
