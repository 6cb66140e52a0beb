/*
 * Targets the eight squares around a unit, using Board's neighbor offsets copied once per
 * instance.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Pawnbarian.Core
{
	public class AllNeighbors : TargetPattern
	{
        protected override List<Vector2Int> Targets => targets;

        private readonly List<Vector2Int> targets = Board.Neighbors.ToList();
    }
}
