/*
 * Drives a home heater's on/off state and emissive look from the shared home power source. The
 * behaviour is bound to a saved Heater actor, which holds the on flag and a per-second power cost
 * derived from the hourly cost. Toggle refuses to switch on without power, and FixedUpdate
 * switches the heater off once finite power runs out. Each frame, Update turns the power and on
 * state into a DeviceState and repaints the cached emission materials. CostPower passes
 * consumption straight to the power source, so the heater draws from the same pool as the other
 * home devices.
 */
using System;
using System.Collections.Generic;
using Undying.Item;
using Undying.Service;
using UnityEngine;
using UnityEngine.Serialization;
using Undying.Interaction;

namespace Undying.Actor
{
    public class HeaterBehaviour : MonoActorBehaviour<Heater>, IInteractTarget, IToggleDevice, IDevice, IHeater
    {
        [FormerlySerializedAs("homePowerSoruce")]
        [SerializeField]
        private HomePowerSource homePowerSource;
        
        [SerializeField]
        private float powerCostPerHour = 1f;

        [SerializeField]
        private MeshRenderer[] emissions;

        private Heater _heater;

        private readonly Dictionary<Material, Color> _materialsCache = new Dictionary<Material, Color>();

        /// <summary>
        /// Must run before Toggle, because Toggle reads _heater without a null check.
        /// </summary>
        public override void Bind(Heater actor)
        {
            _heater = actor;
            
            // Converts the hourly cost into a per-second amount: the default of 1 per hour gives
            // 1/3600, about 0.000278.
            _heater.powerCostPerTick = powerCostPerHour/3600f;
        }

        public override Heater Get_NewActor()
        {
            return new Heater
            {
                ActorIdHash = GetActorId(),
                SerializeIdBytes = GetSerializedId(),
                
                isOn = true
            };
        }

        public bool Available => true;
        public float InteractDistance => 10f;
        public int Priority => 0;
        public string GetDialogTitle() => string.Empty;

        public Vector3 GetOperationTipPosition() => transform.position;

        public bool TryCast<T>(out T target) where T : class
        {
            target = default;
            return false;
        }

        /// <summary>
        /// Reports off until an actor is bound, which lets Update and Working run safely before
        /// Bind.
        /// </summary>
        public bool IsOn => _heater?.isOn ?? false;
        
        public bool HasPower => homePowerSource.CanProvidePower;

        public void Toggle()
        {
            // Only switching on needs power. Switching off is always allowed, so a heater can be
            // turned off even with the generator empty.
            if (_heater.isOn == false && !HasPower)
            {
                var player = CharacterService.GetMainPlayer();
                DialogueService.ShowMemberDialogueBubble(player.GetMemberType(), "没有电力");
                return;
            }
            _heater.isOn = !_heater.isOn;
            if (_heater.isOn)
            {
                var mainPlayer = CharacterService.GetMainPlayer();
                DialogueService.CheckAndStartYarnBubbleTalk(BubbleTalkTriggerType.PlayerDeviceOn, DialogueService.GetCommonTerms("Heater", mainPlayer.GetMemberType()));
            }
        }

        public string TurnOnInteractId => "InteractData_Common_TurnOn";
        public string TurnOffInteractId => "InteractData_Common_TurnOff";
        
        /// <summary>
        /// Needs both the on flag and CanProvidePower, so a heater that is on but has no generator
        /// output does not count as working.
        /// </summary>
        public bool Working => IsOn && HasPower;
        
        public bool CanToggle => true;
        
        private static readonly int Tint = Shader.PropertyToID("_Tint");
        private static readonly int Power = Shader.PropertyToID("_HasPower");

        public void CostPower(float power)
        {
            homePowerSource.CostPower(power);
        }

        private void Start()
        {
            // Renderer.material gives each renderer its own material instance, so tinting here
            // does not change the shared asset. The original _Tint of each instance is kept so
            // that it can be restored after a power cut.
            foreach (var emission in emissions)
            {
                var mat = emission.material;
                _materialsCache.Add(mat, mat.GetColor(Tint));
            }
        }

        private void Update()
        {
            Refresh(GetDeviceState());
        }

        private void FixedUpdate()
        {
            if (_heater == null)
                return;
            // Forces the heater off when finite power is gone, so the player must toggle it on
            // again once power returns. When InfinitePower is set the flag is left alone.
            if(homePowerSource.InfinitePower == false && !HasPower && IsOn)
                _heater.isOn = false;
        }

        private DeviceState GetDeviceState()
        {
            // Power is checked before the on flag, so an empty finite source shows NoPower even
            // when the heater is on.
            if (!homePowerSource.InfinitePower && homePowerSource.RemainingPower <= 0)
                return DeviceState.NoPower;
            if (!IsOn)
                return DeviceState.PowerNotRun;
            return DeviceState.PowerAndRunning;
        }

        private void Refresh(DeviceState state)
        {
            switch (state)
            {
                case DeviceState.NoPower:
                {
                    foreach (var matPair in _materialsCache)
                    {
                        // With no power only the tint is blacked out. _HasPower keeps its last
                        // value until power comes back.
                        matPair.Key.SetColor(Tint, Color.black);
                    }
                    break;
                }
                case DeviceState.PowerNotRun:
                case DeviceState.PowerAndRunning:
                {
                    foreach (var matPair in _materialsCache)
                    {
                        var mat = matPair.Key;
                        var color = matPair.Value;
                    
                        mat.SetColor(Tint, color);
                        // When powered, the original tint comes back and the shader's _HasPower is
                        // set to 1 only while the heater is on.
                        mat.SetFloat(Power, IsOn ? 1 : 0);
                    }
                    break;
                }
                default:
                    throw new ArgumentOutOfRangeException(nameof(state), state, null);
            }
        }
    }
}
