/*
 * Component exposing a serialized symptom category type through a read-only property.
 */
using Undying;
using UnityEngine;

namespace Undying
{
    public class SymptomCategory : MonoBehaviour
    {
        [SerializeField]private SymptomCategoryType type;

        public SymptomCategoryType Type => type;
    }
}
