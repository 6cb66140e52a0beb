/*
 * Trigger trait that spawns an enemy of a random configured type on each tile a subclass selects,
 * passing the triggering enemy's tile. Each new enemy telegraphs its attacks at once.
 */
using Goodies;
using System.Collections.Generic;
using UnityEngine;

namespace Pawnbarian.Core
{
    public abstract class Spawn : TriggerTrait
    {
        [SerializeField] protected EnemyType[] spawnTypes;

        protected abstract IEnumerable<Tile> Targets(Game game, Enemy self, Vector2Int direction);

        public override void Trigger(Game game, Enemy self, Vector2Int direction)
        {
            foreach (var target in Targets(game, self, direction))
            {
                game.EnemyManager.SpawnEnemy(spawnTypes.RandomElement(), target, null, self.Tile).TelegraphAttacks();
            }
        }
    }
}
