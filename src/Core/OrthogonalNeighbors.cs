/*
 * Target pattern using its own list copy of Board.Orthogonals, made when the object is created.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Pawnbarian.Core
{
    public class OrthogonalNeighbors : TargetPattern
    {
        protected override List<Vector2Int> Targets => targets;
        private readonly List<Vector2Int> targets = Board.Orthogonals.ToList();
    }
}
