/*
 * Shows the home power state on a separate object through a progress bar of remaining power, a
 * powered or unpowered sprite, and a tint on a light material. Power figures come from the
 * serialized HomePowerSource, while the on flag comes from the world's home generator. Start
 * fetches that generator only after the save service reports the save as loaded. FixedUpdate
 * derives a DeviceState every step and redraws the visuals only when the state changes. Toggle
 * flips the generator and plays a sound, and CostPower passes the cost on to the power source.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using SF;
using Undying.Actor;
using Undying.Interaction;
using Undying.World;
using UnityAtoms.BaseAtoms;
using Random = UnityEngine.Random;
namespace Undying
{
    /// <summary>
    /// 用于监测 家 的发电机是否开启
    /// </summary>
    public class ElectricityMonitorBehaviour : MonoBehaviour,IInteractTarget,IToggleDevice
    {
        [SerializeField] private PlantProgressBar progressBar;

        [SerializeField] private Undying.Actor.HomePowerSource homePowerSource;
        [SerializeField] private SpriteRenderer spriteRenderer;
        [SerializeField] private Sprite hasPowerSprite;
        [SerializeField] private Sprite noPowerSprite;

        [SerializeField] private MeshRenderer lightMeshRenderer;


        private static readonly int Power = Shader.PropertyToID("_HasPower");
        private static readonly int Tint = Shader.PropertyToID("_Tint");


        #region 交互接口

        public bool Available => true;

        public float InteractDistance => 10;

        public int Priority => 0;

        public string GetDialogTitle()
        {
            return string.Empty;
        }

        public Vector3 GetOperationTipPosition()
        {
            return this.transform.position;
        }

        public bool TryCast<T>(out T target) where T : class
        {
            target = null;
            return false;
        }

        #endregion

        #region IToggleDevice

        /// <summary>
        /// Null until Start's wait ends; IsOn reports false until then.
        /// </summary>
        private ElectricityGenerator _electricityGenerator;

        public bool IsOn
        {
            get { return _electricityGenerator == null ? false : _electricityGenerator.isOn; }
        }
        /// <summary>
        /// Infinite power counts as having power whatever the store holds.
        /// </summary>
        public bool HasPower => homePowerSource.InfinitePower || homePowerSource.RemainingPower>0;
        public void Toggle()
        {
            // Requires Start to have fetched the generator first; until then the field is null.
            _electricityGenerator.Toggle();
            
            // A 3D one-shot sound plays at this object on every toggle.
            Service.SoundService.PlaySFX3DOneShot("event:/SFX Rowan/UI/Error", transform.position);
        }

        public string TurnOnInteractId
        {
            get { return "InteractData_Common_TurnOn";}
        }
        public string TurnOffInteractId
        {
            get { return "InteractData_Common_TurnOff";}
        }


        public bool CanToggle => true;
        public void CostPower(float power)
        {
            homePowerSource.CostPower(power);
        }

        #endregion

        private async void Start()
        {
            // Grabbed before the first await so that Refresh, reachable from FixedUpdate while
            // Start is still waiting, already has a material to write to.
            _instanceMaterial = lightMeshRenderer.material;
            // Checks once per yield until the save has loaded, and stops the method if play mode
            // has ended in the meantime.
            while (Service.SaveService.SaveLoaded == false)
            {
                if (!Application.isPlaying)
                {
                    return;
                }
                await Task.Yield();
            }

            _electricityGenerator = GameWorldBase.Instance.HomeElectricityGenerator;
            // Starts from NoPower; FixedUpdate refreshes once the real state differs from it.
            _stateCache = DeviceState.NoPower;
            Refresh(DeviceState.NoPower);
        }


        private void FixedUpdate()
        {
            // With infinite power the bar is shown empty rather than full.
            if (homePowerSource.InfinitePower)
            {
                progressBar.SetProgress(0);
            }
            else
            {
                // Fraction of the source's maximum, for example 30 of 120 gives 0.25.
                progressBar.SetProgress(homePowerSource.RemainingPower / homePowerSource.MaxPower);
            }

            var state = GetDeviceState();
            // Visuals are rewritten only on a state transition, for example NoPower to PowerNotRun
            // when fuel arrives, or PowerNotRun to PowerAndRunning after a toggle.
            if (state != _stateCache)
            {
                _stateCache = state;
                _dirty = true;
            }

            if (_dirty)
            {
                Refresh(_stateCache);
                _dirty = false;
            }
        }


        private DeviceState _stateCache;
        private bool _dirty;

        private DeviceState GetDeviceState()
        {
            // Same rule as the generator: infinite power counts as powered even when the store is
            // empty.
            if (!homePowerSource.InfinitePower && (homePowerSource.RemainingPower <= 0))
            {
                return DeviceState.NoPower;
            }
            else
            {
                if (!IsOn)
                {
                    return DeviceState.PowerNotRun;
                }


                return DeviceState.PowerAndRunning;
            }
        }

        private Material _instanceMaterial;

        private void Refresh(DeviceState state)
        {
            switch (state)
            {
                case DeviceState.NoPower:
                    _instanceMaterial.SetColor(Tint, Color.black);
                    spriteRenderer.sprite = noPowerSprite;

                    break;
                case DeviceState.PowerNotRun:
                // Both powered states share a grey tint and the powered sprite; only _HasPower
                // differs, and it is taken from IsOn at the moment of the refresh.
                case DeviceState.PowerAndRunning:
                    _instanceMaterial.SetColor(Tint, new Color(0.75f, 0.75f, 0.75f, 1));
                    spriteRenderer.sprite = hasPowerSprite;
                    _instanceMaterial.SetFloat(Power, IsOn ? 1 : 0);

                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(state), state, null);
            }
        }
    }
}
