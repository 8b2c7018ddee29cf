using System;
using UnityEngine;

namespace Undying.GameCharacter.Attribute
{
    /// <summary>
    /// One saved attribute of a character (hp, hunger, affection, ...): a value kept inside its
    /// range.
    /// </summary>
    [Serializable]
    public class GameUserAttribute
    {
        public string attributeId;

        public float finalMinValue;

        public float savedMaxValue;

        [SerializeField]
        private float currentValue;

        public GameUserAttribute(string attributeId)
        {
            this.attributeId = attributeId;
        }

        public float MinValue => finalMinValue;

        public float MaxValue => savedMaxValue;

        /// <summary>
        /// Set values are clamped into the range.
        /// </summary>
        public float CurrentValue
        {
            get => currentValue;
            set => currentValue = Mathf.Clamp(value, finalMinValue, Mathf.Max(finalMinValue, savedMaxValue));
        }

        /// <summary>
        /// Changes the range and clamps the current value into it.
        /// </summary>
        public void SetRangeValue(float minValue, float maxValue)
        {
            finalMinValue = minValue;
            savedMaxValue = maxValue;
            CurrentValue = currentValue;
        }
    }
}
