/*
 * Central event hub with two channels. String triggers carry an object array: Trigger calls the
 * any-trigger listeners, then the delegate registered for that name, then forwards the same event
 * to Bolt's CustomEvent on the global event center and the main camera. Typed events go through
 * RegisterEvent, UnRegisterEvent and Publish, keyed by the event's compile-time type. OnLoad
 * publishes the instance and binds Trigger, Register and Unregister into EventService. Clear drops
 * the string trigger map until the next OnLoad rebuilds it.
 */
using Bolt;
using System;
using System.Collections.Generic;
using System.Text;
using Undying;
using Undying.GameSystem;
using Undying.Service;
using UnityEngine;

namespace Undying.EventBus
{
    [CreateAssetMenu(menuName = "Undying/Systems/EventBusSystem")]
    public class EventBusSystem : GameSystemBase
    {
        public static EventBusSystem Instance;

        /// <summary>
        ///     C#接管的自定义事件管理器
        /// </summary>
        private Dictionary<string, Action<object[]>> triggerMap = new Dictionary<string, Action<object[]>>();

        /// <summary>
        /// Receives every trigger with its name, before the name-specific delegates run.
        /// </summary>
        private event Action<string, object[]> AnyTriggerEvent;

        /// <summary>
        ///     C#接管的内置事件管理器
        /// </summary>
        private Dictionary<Type, List<IEventListener>> eventMap = new Dictionary<Type, List<IEventListener>>();

        /// <summary>
        /// When set, each Trigger call writes its name and arguments to the console.
        /// </summary>
        [SerializeField] private bool log;

        /// <summary>
        /// Reused across log lines and cleared before each one.
        /// </summary>
        private StringBuilder _logBuilder;
        protected override void OnLoad()
        {
                Instance = this;
                _logBuilder = new StringBuilder();
                RegistServiceImpl();

                // Rebuilds the map after Clear has set it to null.
                if (triggerMap == null)
                {
                    triggerMap = new Dictionary<string, Action<object[]>>();
                }
            }

            private void RegistServiceImpl()
            {
                EventService.TriggerImpl = Trigger;
                EventService.RegisterImpl = Register;
                EventService.UnregisterImpl = Unregister;
            }

        #region 自定义事件，C#层接管实现

        public GameObject EventCenter
        {
            get { return GlobalEventCenter.Instance; }
        }

        /// <summary>
        /// A callback added twice is invoked twice per trigger, as with any C# event.
        /// </summary>
        public void Register(Action<string, object[]> callback)
        {
            if (callback != null)
            {
                AnyTriggerEvent += callback;
            }
        }

        public void Register(string trigger, Action<object[]> callback)
        {
            // After Clear, the map is null and registrations are silently ignored until OnLoad
            // runs again.
            if (triggerMap == null)
                return;
            
            if (!string.IsNullOrEmpty(trigger) && callback != null)
            {
                Action<object[]> v;
                if (triggerMap.TryGetValue(trigger, out v))
                {
                    // Multiple callbacks on one name combine into a single multicast delegate,
                    // invoked in registration order.
                    triggerMap[trigger] += callback;
                }
                else
                {
                    triggerMap.Add(trigger, callback);
                }
            }
        }


        /// <summary>
        ///     取消注册Any事件
        /// </summary>
        /// <param name="callback"></param>
        public void Unregister(Action<string, object[]> callback)
        {
            if (callback != null)
            {
                AnyTriggerEvent -= callback;
            }
        }

        public void Unregister(string trigger, Action<object[]> callback)
        {
            if (triggerMap == null)
                return;
            
            if (callback == null)
                return;

            if (triggerMap.ContainsKey(trigger))
            {
                // Removing the last callback leaves the key mapped to null; Trigger skips null
                // delegates.
                triggerMap[trigger] -= callback;
            }
        }

        /// <summary>
        ///     触发事件
        /// </summary>
        /// <param name="trigger">事件名称</param>
        /// <param name="args">参数，可为空</param>
        public void Trigger(string trigger, params object[] args)
        {
            if (log)
            {
                // Example: Trigger("Open", 1, "a") logs "[EventBus] Trigger:Open args:1,a".
                _logBuilder.Clear();
                _logBuilder.Append("[EventBus] Trigger:");
                _logBuilder.Append(trigger);
                _logBuilder.Append(" args:");
                for (int i = 0; args != null && i < args.Length; i++)
                {
                    var arg = args[i];
                    if(i != 0)
                        _logBuilder.Append(',');
                    _logBuilder.Append(arg);
                }
                Debug.Log(_logBuilder.ToString());
            }

            // Checked after logging, so an empty name is still logged before the exception is
            // thrown.
            if (string.IsNullOrEmpty(trigger))
                throw new Exception("Trigger不能为空");

            
            //Any
            AnyTriggerEvent?.Invoke(trigger, args);

            Action<object[]> v;
            // Listener exceptions are not caught here, so a throwing any-trigger or named listener
            // stops the rest of Trigger, including the Bolt forwarding.
            if (triggerMap != null && triggerMap.TryGetValue(trigger, out v)) //有订阅
            {
                if (v != null)
                {
                    v.Invoke(args);
                }
            }

            //同时触发Bolt的CustomEvent.Trigger事件 
            try
            {
                var mainCamera = UnityEngine.Camera.main;
                // Only zero to three arguments are forwarded to Bolt; with four or more, the C#
                // listeners still run but no Bolt event is sent.
                if (args == null || args.Length == 0)
                {
                    CustomEvent.Trigger(EventCenter, trigger);

                    if (mainCamera != null)
                        CustomEvent.Trigger(mainCamera.gameObject, trigger);
                }
                else if (args.Length == 1)
                {
                    CustomEvent.Trigger(EventCenter, trigger, args[0]);
                    if (mainCamera != null)
                        CustomEvent.Trigger(mainCamera.gameObject, trigger, args[0]);
                }
                else if (args.Length == 2)
                {
                    CustomEvent.Trigger(EventCenter, trigger, args[0], args[1]);
                    if (mainCamera != null)
                        CustomEvent.Trigger(mainCamera.gameObject, trigger, args[0], args[1]);
                }
                else if (args.Length == 3)
                {
                    CustomEvent.Trigger(EventCenter, trigger, args[0], args[1], args[2]);
                    if (mainCamera != null)
                        CustomEvent.Trigger(mainCamera.gameObject, trigger, args[0], args[1], args[2]);
                }
            }
            catch (Exception e)
            {
                // Bolt forwarding errors are logged with the event name and do not reach the
                // caller.
                Debug.LogError("转发Bolt事件遇到错误,EventName:" + trigger);
                Debug.LogException(e);
            }
        }

        #endregion


        #region 内置事件，C#层接管实现

        /// <summary>
        ///     注册一个事件
        /// </summary>
        /// <param name="receiver">接收器</param>
        /// <typeparam name="T"></typeparam>
        public void RegisterEvent<T>(IEventListener<T> receiver) where T : IEvent
        {
            if (receiver != null)
            {
                var type = typeof(T);
                // Registering the same receiver twice adds it twice, so it handles each event
                // twice.
                if (!eventMap.ContainsKey(type))
                    eventMap.Add(type, new List<IEventListener> {receiver});

                else
                    eventMap[type].Add(receiver);
            }
        }

        /// <summary>
        ///     取消注册Event
        /// </summary>
        /// <param name="receiver">接收器</param>
        /// <typeparam name="T">事件类型</typeparam>
        public void UnRegisterEvent<T>(IEventListener<T> receiver)
        {
            if (receiver != null)
            {
                var type = typeof(T);
                if (!eventMap.ContainsKey(type)) //不存在
                    return;

                // Removes one occurrence of the receiver; a type whose list becomes empty keeps
                // its key.
                eventMap[type].Remove(receiver);
            }
        }

        /// <summary>
        ///     触发事件
        /// </summary>
        /// <param name="eventBody">事件主体数据结构</param>
        /// <typeparam name="T">事件类结构（继承IEvent）</typeparam>
        public void Publish<T>(T eventBody)
        {
            // The key is the compile-time T, so publishing a derived event through a variable of
            // its base type reaches only base-type listeners.
            var type = typeof(T); //事件类
            if (!eventMap.ContainsKey(type)) //不存在
                return;

            var receiver = new List<IEventListener>(eventMap[type]);
            // Iterates a snapshot, so listeners added or removed during publish do not shift the loop.
            for (var i = 0; i < receiver.Count; i++)
            {
                var eventListener =
                    receiver[i] as IEventListener<T>; //获得对应的事件监听器
                // The as-cast matches because RegisterEvent stores each receiver under the same
                // typeof(T) that it implements IEventListener<T> for.
                eventListener.Handle(eventBody);
            }
        }


        /// <summary>
        ///     上一场景Clear操作
        /// </summary>
        public void Clear()
        {
            // Only the string trigger map is dropped; any-trigger listeners and typed listeners
            // stay registered.
            triggerMap = null;
        }

        #endregion
    }
}
