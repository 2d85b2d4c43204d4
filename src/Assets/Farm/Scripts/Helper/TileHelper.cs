using UnityEngine;

namespace Assets.Farm.Scripts.Helper
{
    /// <summary>
    /// Converts between world positions and map tiles. The map is 125 x 125 tiles of 4 x 4 world
    /// units (the placement grid's cell spacing) laid from world (240, 240), the corner of the
    /// camera's farm rectangle: tile (x, y) covers world x from 240 + 4x to 244 + 4x and z alike,
    /// and a footprint's TilePosition is its corner tile with the lowest x and y.
    /// </summary>
    public static class TileHelper
    {
        private const float TileWorldSize = 4f;

        private const float Origin = 240f;

        public static readonly Point MapSize = new Point(125, 125);

        /// <summary>
        /// The tile that holds a world position, e.g. (502, 0, 530) gives (65, 72).
        /// </summary>
        public static Vector2 PositionToTile(Vector3 position)
        {
            return PositionToTile(position, Point.one, false);
        }

        /// <summary>
        /// The corner tile of a footprint of size tiles centred on a world position; rotated swaps
        /// the footprint's sides. Inverse of TileToPosition.
        /// </summary>
        public static Vector2 PositionToTile(Vector3 center, Point size, bool rotated)
        {
            int width = rotated ? size.y : size.x;
            int depth = rotated ? size.x : size.y;
            // The corner lies half the footprint (size tiles of 4 units, halved) below the centre;
            // adding half a tile before flooring picks the nearest tile edge.
            float cornerX = center.x - Origin - width * TileWorldSize / 2f;
            float cornerZ = center.z - Origin - depth * TileWorldSize / 2f;
            return new Vector2(Mathf.Floor(cornerX / TileWorldSize + 0.5f), Mathf.Floor(cornerZ / TileWorldSize + 0.5f));
        }

        /// <summary>
        /// The world centre of a footprint of size tiles whose corner tile is tile, at height y;
        /// rotated swaps the footprint's sides. E.g. tile (65, 72) size 1 gives (502, y, 530) and
        /// size 2 x 3 gives (504, y, 534).
        /// </summary>
        public static Vector3 TileToPosition(Vector2 tile, Point size, bool rotated, float y)
        {
            int width = rotated ? size.y : size.x;
            int depth = rotated ? size.x : size.y;
            return new Vector3(Origin + (tile.x + width / 2f) * TileWorldSize, y, Origin + (tile.y + depth / 2f) * TileWorldSize);
        }
    }
}
