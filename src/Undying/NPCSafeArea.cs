/*
 * A circular zone around this object that reports whether a target lies within _radius, measured
 * on the horizontal plane.
 */
using UnityEngine;


namespace Undying
{
    public class NPCSafeArea : MonoBehaviour
    {
        public float _radius;

        public bool IsInSafeArea(Transform target)
        {
            var targetPos = target.position - transform.position;
            // Height is ignored, so an offset of (3, 10, 4) gives a distance of 5, which is inside
            // when _radius is 6.
            targetPos.y = 0;
            
            // Comparing squared lengths avoids a square root. A target exactly at the radius
            // counts as outside.
            if (targetPos.sqrMagnitude < _radius * _radius)
            {
                return true; 
            }
            return false;
        }
    }
}
