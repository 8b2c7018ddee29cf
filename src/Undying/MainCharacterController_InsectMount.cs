/*
 * Exposes the points where insects attach and how many are still free. When not caught, every
 * point is free.
 */
using UnityEngine;

namespace Undying
{
    public abstract partial class MainCharacterController<T>
    {
        public Transform GetMountPoint(int index)
        {
            return insectMountPoints[index];
        }

        public int RemainMountPointCount {
            get {
                if (CatchContext == null)
                {
                    return insectMountPoints.Length;
                }

                if (CatchContext is InsectCatchContext c && c.Catcher is InsectCatchProxy p)
                {
                    // Each sub-catcher of an insect catch takes one point, clamped to the
                    // available range. For example, 4 points with 3 sub-catchers leave 1, and 6
                    // sub-catchers leave 0. Any other catch type leaves none.
                    return Mathf.Clamp(insectMountPoints.Length - p.SubCatcherCount,0,insectMountPoints.Length);
                }

                return 0;
            }
        }
    }
}
