/*
 * Blights the in-bounds tiles directly above, right, below and left of the enemy, up to four; an
 * enemy in a corner blights only two.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Pawnbarian.Core
{
    public class BlightOrthogonalNeighbors : Blight
    {
        protected override IEnumerable<Tile> Targets(Game game, Enemy self, Vector2Int direction) =>
            Board.Orthogonals
            .Select(orthogonal => self.Tile.Position + orthogonal)
            .Where(position => game.Board.IsInbounds(position))
            .Select(position => game.Board[position]);
    }
}
