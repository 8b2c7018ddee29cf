/*
 * Component that holds a condition type and a list of symptom ids, exposed as EffectIds.
 */
using UnityEngine;

namespace Undying.GameCharacter.Symptom
{
    public class PreConditional : MonoBehaviour
    {
        [SerializeField]
        string[] symptomIds;
        public ConditionType conditionType;
        public string[] EffectIds => symptomIds;
    }
}
