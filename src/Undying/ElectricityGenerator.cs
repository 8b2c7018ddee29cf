/*
 * Serializable actor state for a generator: an on/off flag, a power store kept in the serialized
 * field temp, and an InfinitePower flag that makes HasPower true whatever the store holds. Toggle
 * only flips the flag.
 */
using System;
using Bolt;
using SF;
using Undying.Actor;
using UnityAtoms.BaseAtoms;
using UnityEngine;
using Random = UnityEngine.Random;

namespace  Undying
{
    [Serializable]
    public class ElectricityGenerator : GameActor,IToggleDevice
    {
        [SerializeField]
        float temp;
        public float MaxPower;
        public bool isOn;

        public bool InfinitePower;   
        public bool IsOn => isOn;

        public bool HasPower
        {
            get { return InfinitePower || remainingPower > 0; }
        }

        public void Toggle()
        {
            isOn = !isOn;
        }

        public string TurnOnInteractId
        {
            get { return "InteractData_Common_TurnOn";}
        }
        public string TurnOffInteractId
        {
            get { return "InteractData_Common_TurnOff";}
        }


        public bool CanToggle
        {
            get { return true;}
        }
        public void CostPower(float power)
        {
        }

        /// <summary>
        /// remainingPower is the read/write view of temp.
        /// </summary>
        public float remainingPower { get => temp; set => temp = value; }
    }
}
