using UnityEngine;

namespace Undying
{
    /// <summary>
    /// A character insects can mount on its mount points.
    /// </summary>
    public interface IInsectMountTarget
    {
        int RemainMountPointCount { get; }
        Transform GetMountPoint(int index);
    }
}
