// Stand-in for UnityEngine.Tilemaps: a tile map keeping its tiles by cell, cells one unit wide.
using System.Collections.Generic;

namespace UnityEngine.Tilemaps
{
    public partial class Tilemap : Behaviour
    {
        readonly Dictionary<Vector3Int, TileBase> tiles = new Dictionary<Vector3Int, TileBase>();

        public Vector3 cellSize { get; set; } = Vector3.one;
        public Vector3 tileAnchor { get; set; } = new Vector3(0.5f, 0.5f, 0f);

        public void SetTile(Vector3Int position, TileBase tile)
        {
            if (tile == null) tiles.Remove(position);
            else tiles[position] = tile;
        }

        public Vector3 GetCellCenterLocal(Vector3Int position)
            => new Vector3((position.x + tileAnchor.x) * cellSize.x, (position.y + tileAnchor.y) * cellSize.y, (position.z + tileAnchor.z) * cellSize.z);

        public Vector3 GetCellCenterWorld(Vector3Int position) => transform.TransformPoint(GetCellCenterLocal(position));
    }

    public abstract partial class TileBase : ScriptableObject
    {
    }

    public partial class Tile : TileBase
    {
        public Color color = Color.white;
    }
}
