/*
 * Scene behaviour for the home generator. It holds no power state of its own; every read and write
 * goes to GameWorldBase.Instance.HomeElectricityGenerator rather than to the actor passed to Bind.
 * Fuel items add powerPerItem each, capped at maxPower, and CostPower subtracts from the store.
 * Each frame, Update redraws the progress bar and the emission material from the derived
 * DeviceState. FixedUpdate switches the generator off once its finite store empties and keeps it
 * on when it has infinite power. It also answers interaction and toggle queries, passing toggling
 * and the interact ids on to the generator.
 */
using System;
using Bolt;
using SF;
using Undying.Actor;
using Undying.Interaction;
using Undying.World;
using UnityAtoms.BaseAtoms;
using UnityEngine;
using Random = UnityEngine.Random;

namespace  Undying
{
    public class ElectricityGeneratorBehaviour : Undying.Actor.MonoActorBehaviour<ElectricityGenerator>, IPowerSource,
        IInteractTarget,IDevice, IGasolineReceiver
    {
        [SerializeField] private float powerPerItem = 10;
        [SerializeField] private float maxPower = 100;
        [SerializeField] private MeshRenderer mesh;
        [SerializeField] private Animator animator;
        [SerializeField] private PlantProgressBar progressBar;
        [SerializeField] private string fuelItemId = "Item_Material_Gasoline_T01";
        [SerializeField] private StringConstant powerBackOnEvent;
        /// <summary>
        /// 本地缓存，减少GC
        /// </summary>
        private Material emissionMaterial;

        public void CostPower(float value)
        {
            // A cost larger than the remaining store is ignored entirely. Otherwise the result is
            // clamped to 0..100. For example, with 5 remaining a cost of 8 changes nothing, and a
            // cost of 3 leaves 2.
            if (RemainingPower >= value)
            {
                Generator.remainingPower =  Mathf.Clamp(Generator.remainingPower - value, 0, 100);
            }
        }

        /// <summary>
        /// Accepts fuel only when the electricity service is not in infinite-power mode and at
        /// least one more item is needed.
        /// </summary>
        public bool CanReceive => !ElectricityService.InfinitePower && GetNeedFuelCount() > 0;

        public void Receive(Item.ItemInfo item)
        {
            AddPower(item);
        }

        public GameObject GameObject => gameObject;
        public string FuelItemId => fuelItemId;


        /// <summary>
        /// Resolves to the world's home generator, or null before a world instance exists;
        /// assignments are discarded.
        /// </summary>
        private ElectricityGenerator Generator
        {
            get { return GameWorldBase.Instance != null ? GameWorldBase.Instance.HomeElectricityGenerator : null; }
            set { }
        }

        public float RemainingPower  
        {
            get
            {
                return Generator == null ? 0 : Generator.remainingPower;
            }
        }  

        public bool CanProvidePower
        {
            // Looks only at the stored amount, so an infinite-power generator with an empty store
            // reports false here.
            get { return IsOn && RemainingPower > 0; }
        }

        public float PowerPerItem
        {
            get { return powerPerItem; }
        }
    
        private void Start()
        {
            if (mesh != null)
            {
                // Index 1 requires the mesh to have at least two materials.
                emissionMaterial = mesh.materials[1];
            }
        }

        private void Update()
        {
            // progressBar must be assigned; it shows the fraction of maxPower, for example 25 of
            // 100 gives 0.25.
            progressBar.SetProgress(RemainingPower / maxPower);
            Refresh(GetDeviceState());
        }

        private void FixedUpdate()
        {
            if (Generator == null)
            {
                return;   
            }
            // Auto shut-off: a finite generator that has run dry is switched off, and its animator
            // is set to "Off".
            if (IsOn && (!Generator.InfinitePower))
            {
                if (RemainingPower <= 0)
                {
                    IsOn = false;
                    RefreshAnimState(IsOn);
                }
            }

            // Infinite power forces the generator back on, so a Toggle off is undone on the next
            // physics step.
            if (Generator.InfinitePower)
            {
                if (!Generator.IsOn)
                {
                    Generator.isOn = true;
                }
            }
        }
    

        public void AddPower(Item.ItemInfo item)
        {
            // Other item ids add nothing. count items add count × powerPerItem, capped at
            // maxPower. For example, 3 items at 10 each on a store of 85 gives 100.
            if (item.itemId == "Item_Material_Gasoline_T01")
            {
                Generator.remainingPower =  Mathf.Clamp(Generator.remainingPower + item.count * powerPerItem, 0, maxPower);
            }
        }

        public int GetNeedFuelCount()
        {
            // Rounds up so that a partly empty store still asks for one item: (100 − 95) / 10 =
            // 0.5, which becomes 1. The generator must not be null here.
            return Mathf.CeilToInt((maxPower - Generator.remainingPower) / powerPerItem);
        }

        public Item.ItemInfo RemoveGasoline()
        {
            // Takes out one item's worth of power as one gasoline item, but only when a whole
            // item's worth remains. Otherwise it returns ItemInfo.Null and leaves the store
            // untouched.
            if (RemainingPower >= PowerPerItem)
            {
                Generator.remainingPower -= PowerPerItem;
                return Service.ItemService.CreateItemInfo("Item_Material_Gasoline_T01", 1);
            }
            return Item.ItemInfo.Null;
        }

        private DeviceState GetDeviceState()
        {
            if (Generator == null)
            {
                return DeviceState.NoPower;
            }
            // Infinite power counts as powered even when the store is empty.
            if (Generator.remainingPower <= 0 && !Generator.InfinitePower)
            {
                return DeviceState.NoPower;       
            }
            else
            {
                if (!IsOn)
                {
                    return DeviceState.PowerNotRun;
                }
                else
                {
                    return DeviceState.PowerAndRunning;
                }
            }
        }
    
        private static readonly int Tint = Shader.PropertyToID("_Tint");
        private static readonly int Power = Shader.PropertyToID("_HasPower");

        /// <summary>
        /// NoPower only turns the tint black, leaving _HasPower at its last value. The two powered
        /// states share a white tint and differ only in _HasPower.
        /// </summary>
        private void Refresh(DeviceState state)
        {
            if (mesh == null)
            {
                return;
            }

            switch (state)
            {
                case DeviceState.NoPower:
                    emissionMaterial.SetColor(Tint, Color.black);
                    break;
                case DeviceState.PowerNotRun:
                    emissionMaterial.SetColor(Tint, Color.white);
                    emissionMaterial.SetFloat(Power, 0);
                    break;
                case DeviceState.PowerAndRunning:
                    emissionMaterial.SetColor(Tint, Color.white);
                    emissionMaterial.SetFloat(Power, 1);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(state), state, null);
            }
        }

        private void RefreshAnimState(bool value)
        {
            // Plays the animator state "On" or "Off" to match the flag.
            animator.Play(value ? "On" : "Off");
        }

        public override void Bind(ElectricityGenerator a)
        {
            // Works on the world generator, not the parameter: it copies maxPower onto that
            // generator and syncs the animation to its current on state.
            Generator.MaxPower = maxPower;
            RefreshAnimState(IsOn);
        }

        public override ElectricityGenerator Get_NewActor()
        {
            return new ElectricityGenerator()
            {
                ActorIdHash = this.GetActorId(),
                SerializeIdBytes = this.GetSerializedId()
            };
        }

        #region 交互接口

        public bool Available => true;

        public float InteractDistance => 10;

        public int Priority => 0;

        public string GetDialogTitle()
        {
            return Language.GetTheTranslation("Interact_Electricity_Title");
        }

        public string GetDescription()
        {
            return Language.GetTheTranslation("UI/ElectricityAddGasoline_Des");
        }

        public Vector3 GetOperationTipPosition()
        {
            return this.transform.position;
        }

        #endregion

        /// <summary>
        /// Never casts to anything; target is always null and the result is always false.
        /// </summary>
        public bool TryCast<T>(out T target) where T : class
        {
            target = null;
            return false;
        }

        #region IToggleDevice

        public bool IsOn 
        {
            get { return Generator == null ? false : Generator.IsOn; }
            // The only write through this setter is the auto shut-off in FixedUpdate.
            private set { Generator.isOn = value; }
        }

        public bool HasPower => Generator.HasPower;

        /// <summary>
        /// Flips the generator's flag and plays the matching animation right away. With infinite
        /// power, FixedUpdate switches it back on.
        /// </summary>
        public void Toggle()
        {
            Generator.Toggle();
            RefreshAnimState(IsOn);
        }

        public string TurnOnInteractId
        {
            get { return Generator.TurnOnInteractId; }
        }
        public string TurnOffInteractId
        {
            get { return Generator.TurnOffInteractId; }
        }


        public bool CanToggle => true;

        #endregion
    }
}
