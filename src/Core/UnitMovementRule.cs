using System.Collections.Generic;
using UnityEngine;

namespace Pawnbarian.Core
{
    /// <summary>
    /// Filters or reorders the tiles an enemy may move to; rules run in the order the enemy type
    /// lists them.
    /// </summary>
    public abstract class UnitMovementRule : ScriptableObject
    {
        public abstract List<Tile> ChooseMoves(Game game, Unit self, IEnumerable<Tile> targets);
    }

    /// <summary>
    /// A trait that sets its own active state whenever it is evaluated.
    /// </summary>
    public interface IContinuousTrait
    {
        void Evaluate(Game game, Enemy self);
    }
}
