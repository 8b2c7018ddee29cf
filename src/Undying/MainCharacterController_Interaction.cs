/*
 * Supplies interaction options for a target and decides which option providers can be used right
 * now. Options come from the interaction handle, or from an empty queue while the character is not
 * bound. A provider of the common type can refuse while the character runs a command or sneaks;
 * any other provider type is always allowed. Chosen options run their own action with the caller's
 * cancellation source.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;
using Undying;
using Undying.GameCharacter;
using Undying.Service;
using Undying.Inventory;
using Undying.Item;
using Undying.Interaction;
using UnityEngine;

namespace Undying
{
    public abstract partial class MainCharacterController<T>
    {
        #region IInteractOptionProvider

        /// <summary>
        /// 主角是轮询 所有组件: IInteractOptionProvider (继承monobehaviour,获取交互事件)
        /// 然后由主角显示
        /// </summary>
        private readonly Queue<InteractOptionInstance> EmptyQueue = new Queue<InteractOptionInstance>();

        /// <summary>
        /// Returns the shared empty queue until the character is bound, so no options are offered
        /// before binding.
        /// </summary>
        public virtual IEnumerable<InteractOptionInstance> GetInteractOptions(IInteractTarget interactTarget)
        {
            if (!Bound) return EmptyQueue; 
            return interactionHandle.GetInteractOptions(this, interactTarget);
        }

        /// <summary>
        /// 增加的独特交互设定
        /// </summary>
        /// <returns></returns>
        public IEnumerable<InteractOptionInstance> GetAdditionalInteractOptions(IInteractTarget interactTarget)
        {
            return interactionHandle.GetAdditionalInteractOptions(interactTarget);
        }
        
        /// <summary>
        /// Runs the option's own action against its target, passing the caller's cancellation
        /// source through unchanged.
        /// </summary>
        public virtual void OnInteractOptionInteract(InteractOptionInstance option, CancellationTokenSource tokenSource)
        {
            option.Action(option.Target,tokenSource);
        }
        
        public virtual float GetInteractTargetFoundDistance()
        {
            return 10;
        }
        
        /// <summary>
        /// A null provider is refused. For the common provider type, a running command blocks
        /// interaction unless the provider allows it while busy, and sneaking blocks it unless the
        /// provider allows it while sneaking. Any other provider type always passes.
        /// </summary>
        public virtual bool CheckOptionProvider(IInteractOptionProvider provider)
        {
            if (provider == null)
            {
                return false;
            }
            bool hasCommand = HasCommand();
            bool isSneaking = IsSneaking;
            if (provider is InteractOptionProvider normalProvider)
            {
                //忙碌期间不能交互
                if (hasCommand && !normalProvider.BusyCanInteract)
                {
                    return false;
                }
                if (!normalProvider.SneakCanInteract && isSneaking)
                {
                    return false;
                }
            }
            return true;
        }
        #endregion
        
    }
}
