/*
 * Trigger trait that starts the enemy's move as a coroutine run by the game.
 */
using UnityEngine;

namespace Pawnbarian.Core
{
    public class OnCantripMove : TriggerTrait
    {
        public override void Trigger(Game game, Enemy self, Vector2Int direction)
        {
            game.StartCoroutine(self.PerformMove());
        }
    }
}
