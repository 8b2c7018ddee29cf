using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds an Inspector-assigned, serialized list of ScriptableObject assets on a GameObject.
/// </summary>
public class SOReference : MonoBehaviour
{
    [SerializeField] private List<ScriptableObject> scriptableObjects;
}
