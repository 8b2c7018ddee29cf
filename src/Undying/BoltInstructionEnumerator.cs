/*
 * Wraps a GameObject as an enumerator of conversation instructions. Each MoveNext clears Current
 * and invokes OnContinue, and it succeeds only if a handler calls SetInstruction during that call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Undying
{
    public class BoltInstructionEnumerator : IEnumerator<ConversationInstructionBase>
    {
        private GameObject _machine;
        public Action OnContinue;

        public BoltInstructionEnumerator(GameObject machine)
        {
            _machine = machine;
        }

        public bool MoveNext()
        {
            // Current is cleared first, so a step where no handler sets an instruction returns
            // false and ends the enumeration.
            Current = null;
            OnContinue?.Invoke();
            return Current != null;
        }

        public void Reset()
        {
            Current = null;
            _machine.SetActive(false);
            _machine.SetActive(true);
        }

        public ConversationInstructionBase Current { get; private set; }

        object IEnumerator.Current => Current;

        public void Dispose()
        {
        }

        public void SetInstruction(ConversationInstructionBase instruction)
        {
            Current =instruction;
        }
    }
}
