/*
 * Asks the UI service to show the notice for the given inform type and succeeds on the same tick.
 */
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using UnityAtomsCustom;
using Undying.Service;

namespace Undying
{
    public class ShowInform : Action
    {
        public string informType;
        public override TaskStatus OnUpdate()
        {
            UIService.ShowInform(informType);
            return TaskStatus.Success;
        }
    }
}
