using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Undying.GameSystem;
using Undying.Service;
using UnityAtoms.BaseAtoms;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace Undying.Tests
{
    public class KeysAndMenusTests : EngineTest, IDisposable
    {
        readonly List<GameSystemBase> systems = new List<GameSystemBase>();

        T Load<T>() where T : GameSystemBase
        {
            var system = ScriptableObject.CreateInstance<T>();
            systems.Add(system);
            return system;
        }

        void IDisposable.Dispose()
        {
            foreach (var system in systems) system.Unload();
            InputService.ClearAllRebinding();
            EventService.TriggerImpl = null;
            EventService.RegisterImpl = null;
            EventService.UnregisterImpl = null;
            Dispose();
        }

        // A key pressed and let go.
        static void Press(string key)
        {
            foreach (var c in Keyboard.current.allControls)
            {
                if (c.name != key) continue;
                StandIn.InputDriver.Press(c);
                StandIn.InputDriver.Release(c);
            }
        }

        static void Frames(int count)
        {
            for (var i = 0; i < count; i++) StandIn.Engine.Step();
        }

        // The player input system as the game loads it, with the bag key's event.
        VoidEvent LoadPlayerInput()
        {
            var input = Load<PlayerInputSystem>();
            var bag = ScriptableObject.CreateInstance<VoidEvent>();
            SetField(input, "bagButtonEvent", bag);
            SetField(input, "switchActionButtonNames", new List<PlayerInputSystem.InputActionAndStringPair>());
            input.Load();
            return bag;
        }

        [Fact]
        public void TheBagKeyReachesTheBagHandler()
        {
            var opened = 0;
            LoadPlayerInput().Register(() => opened++);

            Press("b");

            Assert.Equal(1, opened);
        }

        [Fact]
        public void ARebindRefusesADisallowedKeyAndTakesAnAllowedOne()
        {
            var opened = 0;
            LoadPlayerInput().Register(() => opened++);
            Load<EventBus.EventBusSystem>().Load();
            var invalid = 0;
            EventService.Register("InvalidKey", _ => invalid++);

            StandIn.Engine.Step();
            var rebind = InputService.Rebind("MainPlayer/Bag");
            Press("enter");
            Frames(3);
            Assert.Equal((1, UniTaskStatus.Pending), (invalid, rebind.Status));
            Press("p");
            Frames(3);

            Assert.Equal("P", rebind.GetAwaiter().GetResult());
            Press("b");
            Press("p");
            Assert.Equal(1, opened);
        }
    }
}
