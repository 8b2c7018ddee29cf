/*
 * A one-shot action that becomes usable only after SetBeCalled. Its anchor is the main player's
 * position, so a move action that runs before it walks there. Perform then succeeds at once, and
 * PostPerform or OnFailed clears the flag, so each call is answered only once.
 */
using SGoap;
using Undying.GameCharacter.Player;
using Undying.Service;
using UnityEngine;

namespace Undying
{
    public class ResponseCallAction : SGoap.Action, IPerformingAction, IDataBind<CharacterAIAgent>
    {
        public (Vector3 position, Vector3 forward, float offsetRange) ActionAnchor =>
            (CharacterService.GetMainPlayer().Position, transform.forward, 1);

        public float MoveSpeed => 3;

        public bool SetDestinationContinuously => true;

        private bool _beCalled;
        /// <summary>
        /// The agent context is not needed and is ignored.
        /// </summary>
        public void Bind(CharacterAIAgent context)
        {
        }

        public override bool IsUsable()
        {
            // Base usability checks are skipped; the called flag alone decides.
            return _beCalled;
        }

        public override bool PrePerform()
        {
            return true;
        }

        public override EActionStatus Perform()
        {
            return EActionStatus.Success;
        }

        public override bool PostPerform()
        {
            _beCalled = false;
            return true;
        }

        public override void OnFailed()
        {
            _beCalled = false;
        }

        public void SetBeCalled()
        {
            _beCalled = true;
        }
    }
}
