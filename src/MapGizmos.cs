/*
 * Holds a Tilemap reference on a component that also runs in edit mode.
 */
using UnityEngine;
using UnityEngine.Tilemaps;

[ExecuteInEditMode]
public class MapGizmos : MonoBehaviour
{
    public Tilemap tileMap;
}
