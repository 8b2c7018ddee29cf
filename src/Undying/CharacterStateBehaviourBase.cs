/*
 * Component base that builds its state object during Awake through a subclass factory.
 */
using Undying.HFSM;

namespace Undying
{
    public abstract class CharacterStateBehaviourBase<T> : StateComponent<T, string> where T : StateBase<string>, new()
    {
        protected override void Awake()
        {
            base.Awake();

            // Runs after base.Awake, storing the subclass-built state in _state.
            _state = CreateState();
        }

        protected abstract T CreateState();

        /// <summary>
        /// Defaults to false; subclasses override it to require exit time.
        /// </summary>
        protected virtual bool NeedExitTime => false;
    }
}
