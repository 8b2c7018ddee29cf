using System.Collections.Generic;
using UnityEngine;

namespace SF
{
    /// <summary>
    /// A flat sector: its origin, facing, radius and half its opening angle in radians.
    /// </summary>
    public class SectorInfo
    {
        public Vector3 _pos;
        public Vector3 _dir = Vector3.forward;
        public float _range;
        public float _halfRad = Mathf.PI;
    }

    public static class SSectorUtils
    {
        private static readonly List<Collider> Results = new List<Collider>();

        /// <summary>
        /// The colliders in the sector's radius whose direction from its origin, on the ground
        /// plane, is within its half angle of its facing. The list is shared between calls.
        /// </summary>
        public static List<Collider> OverlapSector(SectorInfo sector, int layerMask)
        {
            Results.Clear();
            var facing = new Vector3(sector._dir.x, 0f, sector._dir.z);
            foreach (var collider in Physics.OverlapSphere(sector._pos, sector._range, layerMask))
            {
                var offset = collider.transform.position - sector._pos;
                offset.y = 0f;
                if (offset.sqrMagnitude < 1E-6f || Vector3.Angle(facing, offset) <= sector._halfRad * Mathf.Rad2Deg)
                {
                    Results.Add(collider);
                }
            }
            return Results;
        }
    }
}
