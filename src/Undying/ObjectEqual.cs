/*
 * Bolt unit comparing two inputs of any type: true for the same reference, for a non-null a whose
 * Equals accepts b, or for a destroyed Unity object paired with null.
 */
using System;
using Bolt;
using Ludiq;
using UnityEngine;

namespace Undying
{
    public class ObjectEqual : Unit
    {
        [DoNotSerialize]
        public ValueInput objectA;
        
        [DoNotSerialize]
        public ValueInput objectB;

        [DoNotSerialize]
        public ValueOutput result;

        protected override void Definition()
        {
            objectA = ValueInput(typeof(object), nameof(objectA));
            objectB = ValueInput(typeof(object), nameof(objectB));

            result = ValueOutput(nameof(result), CheckGenericEquality);
        }

        private bool CheckGenericEquality(Flow flow)
        {
            object a = flow.GetValue(objectA);
            object b = flow.GetValue(objectB);

            if (a == b)
            {
                return true;
            }

            if (a != null && a.Equals(b))
            {
                return true;
            }

            // Unity's overloaded == treats a destroyed object as null, but the object-typed a == b
            // check above compares references, so a destroyed object against null needs this
            // explicit case, in either order.
            if (a is UnityEngine.Object aUnityObj && aUnityObj == null && b == null) return true;
            if (b is UnityEngine.Object bUnityObj && bUnityObj == null && a == null) return true;

            return false;
        }
    }
}
