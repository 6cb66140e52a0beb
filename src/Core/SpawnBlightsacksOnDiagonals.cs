/*
 * Spawn variant that targets the tiles diagonal to the enemy and registers no extra triggers.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Pawnbarian.Core
{
    public class SpawnBlightsacksOnDiagonals : Spawn
    {
        protected override IEnumerable<Tile> Targets(Game game, Enemy enemy, Vector2Int direction)
        {
            // Adds each diagonal offset to the enemy's position and keeps only in-bounds tiles
            // with no unit, so near an edge or among other units fewer enemies spawn.
            return Board.Diagonals.Select(diagonal => enemy.Tile.Position + diagonal).Where(position => game.Board.IsInbounds(position)).Select(position => game.Board[position]).Where(tile => tile.Unit == null);
        }

        public override void RegisterExtraTriggers(Game game, Enemy self) {}
        public override void UnregisterExtraTriggers(Game game, Enemy self) {}
    }
}
