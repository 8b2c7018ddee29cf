using System;
using UnityEngine;

/// <summary>
/// Gives a scene object a Guid that stays the same across saves, so its actor can be found again.
/// </summary>
public class GuidComponent : MonoBehaviour
{
    [SerializeField] private string serializedGuid;

    /// <summary>
    /// The stored Guid; an object that has none gets a new one on first use.
    /// </summary>
    public Guid GetGuid()
    {
        if (string.IsNullOrEmpty(serializedGuid))
        {
            serializedGuid = Guid.NewGuid().ToString();
        }
        return Guid.Parse(serializedGuid);
    }
}
