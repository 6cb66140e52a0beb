/*
 * Narrows a unit's candidate moves to the tiles away from the board edge when any exist, and falls
 * back to the edge tiles otherwise.
 */
using System.Collections.Generic;
using System.Linq;

namespace Pawnbarian.Core
{
	public class AvoidWalls : UnitMovementRule
    {
        private int Score(Game game, Tile tile)
        {
            if (tile.Position.x == 0) return 0;
            if (tile.Position.x == game.Board.Width - 1) return 0;

            if (tile.Position.y == 0) return 0;
            if (tile.Position.y == game.Board.Height - 1) return 0;

            return 1;
        }

        /// <summary>
        /// Groups scoring 1 (interior) sort above 0 (edge), so the best nonempty group wins; no
        /// targets gives an empty list.
        /// </summary>
        public override List<Tile> ChooseMoves(Game game, Unit self, IEnumerable<Tile> targets) =>
            targets.GroupBy(target => Score(game, target))
            .OrderByDescending(group => group.Key)
            .FirstOrDefault()?.ToList() ?? new();
    }
}
