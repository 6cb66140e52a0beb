/*
 * Lists every offset up to four squares away on both axes except those on the row or column
 * through the origin, giving the TargetPattern base 64 fixed targets.
 */
using System.Collections.Generic;
using System.Linq;
using Goodies;
using UnityEngine;

namespace Pawnbarian.Core
{
    public class AllButCardinals : TargetPattern
    {
        protected override List<Vector2Int> Targets => targets;

        private readonly List<Vector2Int> targets = CalculateTargets().ToList();

        private static IEnumerable<Vector2Int> CalculateTargets()
        {
            for (int x = -4; x < 5; x++)
            {
                for (int y = -4; y < 5; y++)
                {
                    if (x != 0 && y != 0) yield return new Vector2Int(x, y);
                }
            }
        }
    }
}
