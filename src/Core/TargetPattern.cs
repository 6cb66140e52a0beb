/*
 * Base asset for target shapes: subclasses supply a list of relative offsets, and enumerating the
 * pattern, generic or not, walks that list.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Pawnbarian.Core
{
    public abstract class TargetPattern : ScriptableObject, IEnumerable<Vector2Int>
    {
        protected abstract List<Vector2Int> Targets { get; }

        public IEnumerator<Vector2Int> GetEnumerator()
        {
            return Targets.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
