/*
 * Trigger trait that passes the incoming direction on to the player's grasp move and does nothing
 * to the enemy itself.
 */
using UnityEngine;

namespace Pawnbarian.Core
{
    public class Grasp : TriggerTrait
    {
        public override void Trigger(Game game, Enemy self, Vector2Int direction)
        {
            game.Player.TriggerGraspMove(direction);
        }
    }
}
