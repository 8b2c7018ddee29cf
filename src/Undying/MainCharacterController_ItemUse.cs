/*
 * Handles carousel pushing and temporary weapon creation. Entering snaps the character to the
 * carousel's pusher anchor and enters the "PushCarousel" state. Pushing plays the carousel
 * animation. Exiting marks the character as exiting, stops the animation, waits three seconds,
 * awaits getting off and forces the Normal state. Temporary weapons are built from a fresh
 * one-item container, so they do not touch the shared inventory.
 */
using System;
using Cysharp.Threading.Tasks;
using Undying.GameCharacter;
using Undying.Interaction;
using Undying.Inventory;
using Undying.Service;
using UnityEngine;
using UnityEngine.Rendering.Universal;

namespace Undying
{
    
    /// <summary>
    /// MainCharacterController的物品使用相关方法
    /// </summary>
    public abstract partial class MainCharacterController<T>
    {
        /// <summary>
        /// 进入推车的状态
        /// </summary>
        /// <param name="go"></param>
        public void EnterPushCarousel(GameObject go)
        {
            // Position and rotation are taken from the carousel's pusher anchor before the state
            // change, so the push state starts already aligned with it.
            var pushAnchor = go.GetComponent<RotateCarouselBehaviour>().PusherAnchor;
            SetPosition(pushAnchor.position);
            SetRotation(pushAnchor.rotation);
            _stateMachine.RequestStateChange("PushCarousel", true);
        }

        /// <summary>
        /// 退出推车的状态
        /// 这里表现上会有动画拖长的问题
        /// </summary>
        public async void ExitPushCarousel()
        {
            // ExitingPushCarousel stays true for the whole exit, including the three-second wait
            // and getting off. The method is async void, so callers cannot await it or catch its
            // errors.
            ExitingPushCarousel = true;
            
            if (pushCarouselAnimationPlayer.Playing)
            {
                pushCarouselAnimationPlayer.Stop();
            }
            //执行上车动作 停顿一会
            await UniTask.Delay(TimeSpan.FromSeconds(3));
            //下车
            await carouselInteract.GetOff();
            // Normal is forced only after getting off has finished.
            _stateMachine.RequestStateChange("Normal", true);
            
            ExitingPushCarousel = false;
        }

        /// <summary>
        /// 推车
        /// </summary>
        public void PushCarousel()
        {
            pushCarouselAnimationPlayer.Play();
        }

        /// <summary>
        /// 创建临时的武器 用于临时表现
        /// 因为生成武器会导致一系列数据变化 比如属性增加 buff增加 状态机改变 所以最好不要每帧创建运作
        /// 当表现为影响武器数值的时候 需要通过事件类似方式 刷新数值
        /// </summary>
        /// <param name="itemId"></param>
        /// <returns></returns>
        public GameObject CreateTempWeapon(string itemId)
        {
            // The weapon is parented under the weapon node. Its item lives in a temporary
            // container, so equipping it changes nothing in the shared inventory.
            Transform parentTransform = GetWeaponParentNode();
            
            var container = new TempItemContainer();
            var item = ItemService.CreateItemInfo(itemId);
            container.AddItem(item.Guid, item);
            var itemRef = container.GetOneItemItemReference();

            return EquipmentInstanceFactory.Create(gameObject, itemRef, parentTransform).gameObject;
        }

        /// <summary>
        /// False when no animation player is assigned, instead of throwing.
        /// </summary>
        public bool IsPushingCarousel => pushCarouselAnimationPlayer != null && pushCarouselAnimationPlayer.Playing;
        public bool InPushCarouselState => _stateMachine.ActiveState.name == "PushCarousel";

        public bool ExitingPushCarousel { get; private set; }
    }
}
