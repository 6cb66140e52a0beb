/*
 * Produces the rook's relative target offsets as straight lines up, right, down and left, rebuilt
 * into a new list each time Targets is read.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Pawnbarian.Core
{
    public class Rook : TargetPattern
    {
        private const int maxRange = 5;
        protected override List<Vector2Int> Targets => CalculatePattern().ToList();

        private IEnumerable<Vector2Int> CalculatePattern()
        {
            // The loop bound is exclusive, so maxRange 5 gives distances 1 to 4 and 16 offsets in
            // total.
            for (int i = 1; i < maxRange; ++i)
                yield return new Vector2Int(0, i);
            for (int i = 1; i < maxRange; ++i)
                yield return new Vector2Int(i, 0);
            for (int i = 1; i < maxRange; ++i)
                yield return new Vector2Int(0, -i);
            for (int i = 1; i < maxRange; ++i)
                yield return new Vector2Int(-i, 0);
        }
    }
}
