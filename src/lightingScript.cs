using UnityEngine;

/// <summary>
/// Marks the object that carries a level's lighting; the day-night system finds it by this.
/// </summary>
public class lightingScript : MonoBehaviour
{
}
