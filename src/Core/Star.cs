/*
 * Star target pattern: fixed offsets along all eight directions at distances 1 and 2.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Pawnbarian.Core
{
    public class Star : TargetPattern
    {
        /// <summary>
        /// Sixteen offsets, with distance 2 listed before distance 1 for each direction. The same
        /// list instance is returned on every read.
        /// </summary>
        private readonly List<Vector2Int> targets = new List<Vector2Int>()
        {
            new Vector2Int(-2, 2), new Vector2Int(-1, 1), new Vector2Int(0, 2), new Vector2Int(0, 1), new Vector2Int(2, 2), new Vector2Int(1, 1),
            new Vector2Int(2, 0), new Vector2Int(1, 0), new Vector2Int(2, -2), new Vector2Int(1, -1), new Vector2Int(0, -2), new Vector2Int(0, -1),
            new Vector2Int(-2, -2), new Vector2Int(-1, -1), new Vector2Int(-2, 0), new Vector2Int(-1, 0)
        };
        protected override List<Vector2Int> Targets => targets;
    }
}
