/*
 * Blights each in-bounds tile among the eight around the enemy; off-board neighbors are dropped
 * before indexing, so an edge enemy blights fewer.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Pawnbarian.Core
{
    public class BlightAllNeighbors : Blight
    {
        protected override IEnumerable<Tile> Targets(Game game, Enemy self, Vector2Int direction) =>
            Board.Neighbors
            .Select(neighbor => self.Tile.Position + neighbor)
            .Where(position => game.Board.IsInbounds(position))
            .Select(position => game.Board[position]);
    }
}
