/*
 * Movement rule that keeps only the candidate tiles whose squared distance to the player comes
 * closest to the configured distance squared.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

namespace Pawnbarian.Core
{
    public class KeepPlayerAtDistance : UnitMovementRule
    {
        [field: SerializeField]
        public int Distance { get; private set; }

        public override List<Tile> ChooseMoves(Game game, Unit self, IEnumerable<Tile> targets)
        {
            var squaredDistance = Distance * Distance;
            // Tiles are grouped by that gap, so equally good tiles all come back together; e.g.
            // Distance 2 gives 4, and a tile at squared distance 4 beats one at 5, while no
            // targets yield an empty list.
            return targets
                .GroupBy(target => Mathf.Abs(squaredDistance - (target.Position - game.Player.Tile.Position).sqrMagnitude))
                .OrderBy(group => group.Key)
                .FirstOrDefault()?
                .ToList()
                ?? new List<Tile>();
        }
    }
}
