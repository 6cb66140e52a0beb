/*
 * Trigger trait that makes the enemy perform its attack, whatever the direction.
 */
using UnityEngine;

namespace Pawnbarian.Core
{
    public class OnCantripAttack : TriggerTrait
    {
        public override void Trigger(Game game, Enemy self, Vector2Int direction)
        {
            self.PerformAttack();
        }
    }
}
