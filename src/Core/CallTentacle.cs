/*
 * Spawns one unit on the free neighboring tile farthest from the player when a non-obstacle enemy
 * is removed. It does so only while the enemy manager's died-this-turn flag is false at that
 * moment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Pawnbarian.Core
{
    public class CallTentacle : Spawn
    {
        protected override IEnumerable<Tile> Targets(Game game, Enemy self, Vector2Int direction)
        {
            var emptyTiles = Board.Neighbors
                .Select(neighbor => self.Tile.Position + neighbor)
                .Where(position => game.Board.IsInbounds(position))
                .Select(position => game.Board[position])
                .Where(tile => tile.Unit == null)
                ;

            if (emptyTiles.Any())
            {
                // Ties in squared distance keep Neighbors order because OrderByDescending is
                // stable; with no free neighbor, nothing spawns.
                Tile tileToSpawn = emptyTiles.OrderByDescending(target => (target.Position - game.Player.Tile.Position).sqrMagnitude).First();
                return new Tile[] { tileToSpawn };
            }

            return Enumerable.Empty<Tile>();
        }
        private void TryTrigger(Game game, Enemy self, Enemy dyingEnemy)
        {
            if (dyingEnemy.Type.isObstacle) return;
            // An owner that is dying itself has already left its tile and calls nothing.
            if (self.Tile.Unit != self) return;
            // Once this flag reads true, removals during that turn call nothing, which caps how
            // many spawns a run of deaths can cause.
            if (game.EnemyManager.AnyEnemyDiedThisTurn) return;
            Trigger(game, self, Vector2Int.zero);
        }

        public override void RegisterExtraTriggers(Game game, Enemy self)
        {
            // The lambda captures self, so each enemy with this trait reacts separately; it is
            // stored so it can be removed exactly later.
            Action<Enemy> tryTrigger = enemy => TryTrigger(game, self, enemy);
            game.EnemyManager.RemovedEnemy += tryTrigger;

            self.ExtraTriggerRegistrar[this] = tryTrigger;
        }
        public override void UnregisterExtraTriggers(Game game, Enemy self)
        {
            Action<Enemy> tryTrigger = self.ExtraTriggerRegistrar[this] as Action<Enemy>;
            game.EnemyManager.RemovedEnemy -= tryTrigger;

            self.ExtraTriggerRegistrar.Remove(this);
        }
    }
}
