using UnityEngine;

/// <summary>
/// Spawns an effect by id at a position.
/// </summary>
public abstract class FXHandlerBase : ScriptableObject
{
    public abstract void Spawn(string id, Vector3 pos);
}
