/*
 * Component exposing a serialized decline category type through a read-only property.
 */
using UnityEngine;

namespace Undying
{
    public class DeclineConfig : MonoBehaviour
    {
        [SerializeField]
        private DeclineCategoryType categoryType;

        public DeclineCategoryType CategoryType => categoryType;
    }
}
