using System.Threading;
using UnityEngine;

namespace Undying.Interaction
{
    /// <summary>
    /// Base of the interaction options kept as components: the player polls them for a target,
    /// shows the ones whose check passes and runs the chosen one.
    /// </summary>
    public abstract class InteractOptionProvider : MonoBehaviour, IInteractOptionProvider
    {
        /// <summary>
        /// The input actions an option's button can be bound to; the name is the button string.
        /// </summary>
        protected enum InteractOptionButtonString
        {
            FirstAction,
            SecondAction,
            ThirdAction,
            Shoot,
        }

        public abstract string Description { get; }

        /// <summary>
        /// An option that names no button of its own is pressed with the first action.
        /// </summary>
        protected virtual string ButtonString => InteractOptionButtonString.FirstAction.ToString();

        public virtual bool IsHold => false;

        /// <summary>
        /// Whether the option is offered while the character is busy with a command.
        /// </summary>
        public virtual bool BusyCanInteract => false;

        /// <summary>
        /// Whether the option is offered while sneaking.
        /// </summary>
        public virtual bool SneakCanInteract => false;

        public virtual string GetButtonString(IInteractTarget interactTarget)
        {
            return ButtonString;
        }

        /// <summary>
        /// An option is offered only while its component is active and enabled.
        /// </summary>
        public virtual bool CheckInteract(IInteractTarget interactTarget)
        {
            return isActiveAndEnabled;
        }

        public virtual void OnInteract(IInteractTarget interactTarget, CancellationTokenSource tokenSource)
        {
        }

        public virtual InteractOptionInstance ConvertToInteractOptionInstance(IInteractTarget interactTarget)
        {
            return new InteractOptionInstance
            {
                ButtonString = GetButtonString(interactTarget),
                IsHold = IsHold,
                State = InteractOptionState.Normal,
                Description = Description,
                Target = interactTarget,
                Provider = this,
                InteractItemProvider = this as IInteractItemProvider,
                Action = OnInteract,
            };
        }
    }
}
