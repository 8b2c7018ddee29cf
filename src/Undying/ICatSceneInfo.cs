using System.Collections.Generic;
using UnityEngine;

namespace Undying
{
    /// <summary>
    /// What the cat needs to know of the current scene: where it wanders, its bowl, and the points
    /// it enters and leaves by.
    /// </summary>
    public interface ICatSceneInfo
    {
        Vector3 GetCatWanderCenter { get; }

        bool HaveCatBowl { get; }

        Transform GetCatBowlTrans { get; }

        Vector3 GetCatBowlAnchorPos { get; }

        bool GetEntrancePoint(string lvId, out Vector3 pointPos);

        List<string> GetEntrancePoints();
    }
}
