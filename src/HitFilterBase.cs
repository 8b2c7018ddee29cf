/*
 * Abstract asset type deciding, per hit object, whether a hit passes.
 */
using UnityEngine;

public abstract class HitFilterBase : ScriptableObject
{
    public abstract bool Filter(GameObject hitObj);
}
