/*
 * Spawn variant that targets a single empty, in-bounds neighbor of the enemy, picked to be as far
 * from the player as possible.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Pawnbarian.Core
{
    public class OnCantripSpawn : Spawn
    {
        protected override IEnumerable<Tile> Targets(Game game, Enemy self, Vector2Int direction)
        {
            var emptyTiles = Board.Neighbors
                .Select(neighbor => self.Tile.Position + neighbor)
                .Where(position => game.Board.IsInbounds(position))
                .Select(position => game.Board[position])
                .Where(tile => tile.Unit == null);

            // With no free neighbor nothing is spawned.
            if (!emptyTiles.Any())
                return Enumerable.Empty<Tile>();
            // Ties keep the earliest neighbor in Board.Neighbors order, as OrderByDescending is
            // stable.
            var target = emptyTiles
                .OrderByDescending(target => (target.Position - game.Player.Tile.Position).sqrMagnitude)
                .First();
            return new[] {target};
        }
    }
}
