/*
 * Plays an eat, heal or drink clip on the Animator's upper-body layer while an item is being used.
 * The clip is chosen from the item prototype's animation tag. Exit is held until that layer has
 * returned to its "None" state and is not mid-transition.
 */
using Undying.HFSM;
using Undying.Item;
using Undying.Service;
using UnityEngine;

namespace Undying
{
    public class CodyUseItemState : UseItemState
    {
        /// <summary>
        /// Animator layer 1; every Play call and check here targets only this layer.
        /// </summary>
        private const int UpperLayerIndex = 1;

        [SerializeField]
        private Animator _animator;

        protected override void OnStateEnter(StateBase<string> state)
        {
            base.OnStateEnter(state);
            // Looks up the prototype from the item set up by the base UseItemState, so
            // base.OnStateEnter must run first.
            var protoType = ItemService.GetItemPrototypeByItemId(_usingItem.itemId);
            switch (protoType._Animation)
            {
                case "eat":
                    _animator.Play("Eat", UpperLayerIndex);
                    break;
                case "heal":
                    _animator.Play("Heal", UpperLayerIndex);
                    break;
                case "drink":
                    _animator.Play("Drink", UpperLayerIndex);
                    break;
                // An unknown tag plays nothing, leaving the layer in whatever state it already
                // holds.
                default:
                    break;
            }
        }

        protected override void OnStateExit(StateBase<string> state)
        {
            // Forces the layer back to "None" without calling base exit.
            _animator.Play("None", UpperLayerIndex);
        }

        protected override bool CanExit(StateBase<string> state)
        {
            // A blend in progress blocks exit even if it is heading to "None".
            if (_animator.IsInTransition(UpperLayerIndex))
            {
                return false;
            }

            // Exit is allowed only once the layer is in "None", which happens when a clip hands
            // control back to it.
            if (_animator.GetCurrentAnimatorStateInfo(UpperLayerIndex).IsName("None"))
            {
                return true;
            }

            return false;
        }
    }
}
