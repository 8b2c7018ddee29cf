/*
 * Tilemap tile asset that adds a TileType to Unity's Tile, creatable from the asset menu.
 */
using UnityEngine;
using UnityEngine.Tilemaps;

namespace Undying
{
    [CreateAssetMenu(menuName = "Custom Tiles/MapTile")]
    public class MapTile : Tile
    {
        public TileType tileType;
    }
}
