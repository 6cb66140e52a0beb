/*
 * Lists every offset up to four squares away on both axes except the origin and the eight squares
 * around it, leaving 72 of the 81 offsets as fixed targets for TargetPattern.
 */
using System.Collections.Generic;
using System.Linq;
using Goodies;
using UnityEngine;

namespace Pawnbarian.Core
{
    public class AllButNearest : TargetPattern
    {
        protected override List<Vector2Int> Targets => targets;

        private readonly List<Vector2Int> targets = CalculateTargets().ToList();

        private static IEnumerable<Vector2Int> CalculateTargets()
        {
            for (int x = -4; x < 5; x++)
            {
                for (int y = -4; y < 5; y++)
                {
                    if (Mathf.Abs(x) > 1 || Mathf.Abs(y) > 1) yield return new Vector2Int(x, y);
                }
            }
        }
    }
}
