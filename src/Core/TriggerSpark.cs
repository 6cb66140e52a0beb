/*
 * Fires spark traits at the enemy's tile, flags a cantrip for this turn, and queues the enemies'
 * on-cantrip traits as a mid-turn trigger.
 */
using UnityEngine;

namespace Pawnbarian.Core
{
    public class TriggerSpark : TriggerTrait
    {
        public override void Trigger(Game game, Enemy self, Vector2Int direction)
        {
            game.Board.InvokeTriggeredSparkTraits(self.Tile);
            game.Player.TriggeredCantripThisTurn = true;
            game.QueueMidTurnTrigger(game.EnemyManager.TriggerOnCantripTraits());
        }
    }
}
