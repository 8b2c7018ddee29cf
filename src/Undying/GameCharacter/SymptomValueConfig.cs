/*
 * Serializable setting that holds either a value or a percent, plus a direction, and turns it into
 * a signed display string. Value mode shows the value; Percent mode shows the percent times 100
 * followed by "%". A Unity Atoms asset type wraps it so it can be stored as an asset.
 */
using System;
using UnityAtoms;
using UnityEngine;
using Undying.GameCharacter;

namespace Undying.GameCharacter
{
    [Serializable]
    public class SymptomValueConfig
    {
        public enum ValueConfigMode
        {
            Value,
            Percent
        }
        public enum ChangeType
        {
            Up,
            Down
        }
        public float value;
        public float percent;
        public ValueConfigMode mode;
        public ChangeType changeType;

        public string GetValueString()
        {
            if (mode == ValueConfigMode.Value)
            {
                return GetSign() + value.ToString();
            }
            else
            {
                // Percent is stored as a fraction: 0.25 with Down renders as "-25%". Number
                // formatting follows the current culture, so the decimal separator can vary.
                return GetSign() + (percent * 100).ToString() + "%";
            }
        }

        private string GetSign()
        {
            // The sign comes only from changeType, not from the sign of the stored number.
            return changeType == ChangeType.Up ? "+" : "-";
        }
    }

    [CreateAssetMenu(fileName = "SymptomValueConfigConstant", menuName = "Unity Atoms/Constants/SymptomValueConfig")]
    [EditorIcon("atom-icon-teal")]
    public class SymptomValueConfigConstant : AtomBaseVariable<SymptomValueConfig>
    {

    }
}
