/*
 * Spawns one unit beside the enemy whenever another non-obstacle enemy is removed, except when the
 * removed enemy is of a type this trait spawns itself. The spawn goes on the free neighboring tile
 * farthest from the player, and nothing spawns when no neighbor is free.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Pawnbarian.Core
{
    public class CallBlightsack : Spawn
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
                // Squared distance ranks tiles without a square root, and the stable sort gives
                // ties to the earlier offset in Neighbors order. Example: with the player two
                // squares to the right, the free left neighbor scores 9 and beats the upper one at
                // 5.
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
            // Ignoring removals of its own spawn types keeps a removed spawn from calling a
            // replacement.
            if (spawnTypes.Any(spawnType => spawnType.Id == dyingEnemy.Type.Id)) return;
            Trigger(game, self, Vector2Int.zero);
        }

        /// <summary>
        /// Fires on every enemy removal; this enemy's own comes after Die has unregistered it.
        /// </summary>
        public override void RegisterExtraTriggers(Game game, Enemy self)
        {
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
