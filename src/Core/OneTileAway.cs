/*
 * Target pattern holding the sixteen offsets of the square ring two tiles out, leaving the eight
 * adjacent tiles out.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Pawnbarian.Core
{
    public class OneTileAway : TargetPattern
    {
        private readonly List<Vector2Int> targets;

        protected override List<Vector2Int> Targets => targets;

        public OneTileAway()
        {
            // The ring runs along y = +2, then x = +2, then y = -2, then x = -2, with each corner
            // listed once.
            targets = new List<Vector2Int>
            {
                new(-2, +2),
                new(-1, +2),
                new(00, +2),
                new(+1, +2),
                new(+2, +2),
                new(+2, +1),
                new(+2, 00),
                new(+2, -1),
                new(+2, -2),
                new(+1, -2),
                new(00, -2),
                new(-1, -2),
                new(-2, -2),
                new(-2, -1),
                new(-2, 00),
                new(-2, +1),
            };
        }
    }
}
