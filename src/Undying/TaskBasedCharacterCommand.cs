/*
 * Reports running, completed and aborted from the status of a UniTask instead of the base state
 * field. The Set methods still change that field on their own. A faulted or canceled task counts
 * as aborted.
 */
using Cysharp.Threading.Tasks;
using Undying.GameCharacter.Player;
using UnityEngine;

namespace Undying
{
    public class TaskBasedCharacterCommand : CharacterCommandBase
    {
        protected TaskBasedCharacterCommand(IPlayer owner, GameObject targetGameObject) : base(owner, targetGameObject) { }
        protected UniTask Task { get; set; }

        public override bool Running
        {
            get => Task.Status == UniTaskStatus.Pending;
        }

        public override bool Completed
        {
            get => Task.Status == UniTaskStatus.Succeeded;
        }

        public override bool Aborted
        {
            get => Task.Status == UniTaskStatus.Faulted || Task.Status == UniTaskStatus.Canceled;
        }
    }
    
}
