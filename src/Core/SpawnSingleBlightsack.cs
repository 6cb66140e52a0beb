/*
 * Spawn variant whose only target is the triggering enemy's own tile.
 */
using System.Collections.Generic;

namespace Pawnbarian.Core
{
    public class SpawnSingleBlightsack : Spawn
    {
        protected override IEnumerable<Tile> Targets(Game game, Enemy self, UnityEngine.Vector2Int direction)
        {
            yield return self.Tile;
        }
    }
}
