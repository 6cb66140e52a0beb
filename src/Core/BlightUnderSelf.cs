/*
 * Blights only the tile the enemy stands on and ignores the direction.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Pawnbarian.Core
{
    public class BlightUnderSelf : Blight
    {
        protected override IEnumerable<Tile> Targets(Game game, Enemy self, Vector2Int direction) => new Tile[] { self.Tile };
    }
}
