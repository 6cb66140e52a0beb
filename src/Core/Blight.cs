/*
 * Base for triggered traits that put one blight on each tile a subclass picks from the enemy's
 * position and the trigger direction.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Pawnbarian.Core
{
    public abstract class Blight : TriggerTrait
    {
        protected abstract IEnumerable<Tile> Targets(Game game, Enemy self, Vector2Int direction);

        public override void Trigger(Game game, Enemy self, Vector2Int direction)
        {
            foreach (Tile t in Targets(game, self, direction))
            {
                t.AddBlight();
            }
        }
    }
}
