/*
 * On enter, looks up the used item's prototype and fires one of four animator triggers according
 * to its _Animation string. A string other than "eat", "drink", "heal" or "inject" fires none.
 * Exit plays "None" on layer 2 at once.
 */
using Undying.Service;
using UnityEngine;

namespace Undying
{
    public class AnlingUseItemState : UseItemState
    {
        private const int useItemLayerIndex = 2;
        /// <summary>
        /// Hashing the trigger names once lets SetTrigger take ints instead of hashing a string on
        /// each call.
        /// </summary>
        private static readonly int Eat = Animator.StringToHash("Eat");
        private static readonly int Drink = Animator.StringToHash("Drink");
        private static readonly int Heal = Animator.StringToHash("Heal");
        private static readonly int Inject = Animator.StringToHash("Inject");
        [SerializeField] Animator _animator;

        protected override void OnStateEnter(Undying.HFSM.StateBase<string> state)
        {
            base.OnStateEnter(state);
            string animParameter = ItemService.GetItemPrototypeByItemId(_usingItem.itemId)._Animation;

            switch (animParameter)
            {
                case "eat":
                    _animator.SetTrigger(Eat);
                    break;
                case "drink":
                    _animator.SetTrigger(Drink);
                    break;
                case "heal":
                    _animator.SetTrigger(Heal);
                    break;
                case "inject":
                    _animator.SetTrigger(Inject);
                    break;
            }
        }

        protected override void OnStateExit(Undying.HFSM.StateBase<string> state)
        {
            _animator.Play("None", useItemLayerIndex);
        }

        // 檢查是否在 Transition 中，以及是否以來到切回到 Upper.None 狀態
        // (使用「來到」而非「使用中」可確保動畫播放至最後，也就是停止時一定為 Upper.None 的狀態)
        protected override bool CanExit(Undying.HFSM.StateBase<string> state)
        {
            if (_animator.IsInTransition(useItemLayerIndex)) return false;
            // If no trigger fired and the layer stays in "None", this returns true on the first
            // check.
            if (_animator.GetCurrentAnimatorStateInfo(useItemLayerIndex).IsName("None")) return true;
            return false;
        }
    }
}
