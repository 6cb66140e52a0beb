/*
 * Owns the live enemies and recycles them through a pool. It spawns floor layouts and single
 * enemies, and runs the enemy turn as a coroutine: every enemy attacks, then every enemy moves, in
 * top-to-bottom, left-to-right order. Deaths arrive through QueueDeath from Enemy.GetDamaged.
 * ProcessDeaths handles them later: it pays gold, calls Die, credits the kill and returns the
 * enemy to the pool.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Goodies;
using UnityEngine;
using Random = System.Random;

namespace Pawnbarian.Core
{
    public class EnemyManager
    {
        private Pool<Enemy> enemyPool;
        private HashSet<Enemy> enemies = new();
        /// <summary>
        /// Each queued entry pairs the dying enemy with the direction of the hit that killed it,
        /// which Die passes on to on-killed traits.
        /// </summary>
        private Queue<(Enemy, Vector2Int)> dyingEnemies = new();
        private bool anyEnemyDiedThisTurn;

        private Game game;

        public EnemyManager(Game game)
        {
            this.game = game;
            enemyPool = new Pool<Enemy>(CreateEnemy);
        }

        /// <summary>
        /// Obstacles are left out of the count.
        /// </summary>
        public int EnemiesCount => enemies.Where(enemy => !enemy.Type.isObstacle).Count();
        /// <summary>
        /// Highest row first, then left to right: (0,4) comes before (3,4), which comes before
        /// (1,2).
        /// </summary>
        private IEnumerable<Enemy> EnemiesByProcessOrder => enemies.OrderByDescending(enemy => enemy.Tile.Position.y).ThenBy(enemy => enemy.Tile.Position.x);
        public bool AnyEnemyDiedThisTurn { get => anyEnemyDiedThisTurn; private set => anyEnemyDiedThisTurn = value; }
        public event Action<Enemy> SpawnedEnemy;
        public event Action<Enemy, Tile> SpawnedEnemyFromSource;
        public event Action SpawnedAnyEnemy;
        public event Action<Enemy> RemovedEnemy;
        public event Action RemovedAnyEnemy;
        public event Action ProcessedDeaths;
        public event Action SpawnedWard;
        public bool SparkHintNeeded => enemies.Any(enemy => enemy.HasSparkTrait);

        /// <summary>
        /// Reads a fixed 5x5 layout and skips empty cells; only enemies placed here drop gold.
        /// </summary>
        public void SpawnFloorEnemies(DungeonFloor dungeonFloor)
        {
            for (var x = 0; x < 5; x++)
            {
                for (var y = 0; y < 5; y++)
                {
                    var enemyType = dungeonFloor[x, y];
                    if (enemyType == null)
                    {
                        continue;
                    }

                    var tile = game.Board[x, y];
                    var extraImmuneTrait = dungeonFloor.extraImmuneTraits[x, y];
                    var enemy = SpawnEnemy(enemyType, tile, extraImmuneTrait);
                    enemy.DropsGold = true;
                }
            }
        }

        /// <summary>
        /// The extra immunity trait is added before EvaluateTraits so it is counted. The spawn
        /// events fire before Place, and EvaluateTraits runs last, once the enemy has a tile.
        /// </summary>
        public Enemy SpawnEnemy(EnemyType type, Tile tile, Trait extraImmuneTrait = null, Tile source = null)
        {
            var enemy = enemyPool.Pop();
            enemies.Add(enemy);

            enemy.Initialize(type);
            if (extraImmuneTrait != null)
            {
                enemy.AddImmuneTrait(extraImmuneTrait);
            }

            SpawnedEnemy?.Invoke(enemy);
            SpawnedAnyEnemy?.Invoke();

            enemy.Place(tile);
            if (source != null)
            {
                SpawnedEnemyFromSource?.Invoke(enemy, source);
            }

            enemy.EvaluateTraits();
            return enemy;
        }

        public Enemy SpawnWard(Tile tile)
        {
            SpawnedWard?.Invoke();
            return SpawnEnemy(game.ward, tile);
        }

        /// <summary>
        /// The enemy returns to the pool for a later SpawnEnemy; removing an obstacle does not set
        /// AnyEnemyDiedThisTurn.
        /// </summary>
        void RemoveEnemy(Enemy enemy)
        {
            enemies.Remove(enemy);
            enemyPool.Push(enemy);
            RemovedEnemy?.Invoke(enemy);
            RemovedAnyEnemy?.Invoke();
            if (enemy.Type.isObstacle)
            {
                return;
            }
            AnyEnemyDiedThisTurn = true;
        }

        /// <summary>
        /// Pauses 0.5 s after each enemy that hit someone, and checks for a loss before any enemy
        /// moves. Each move is awaited, followed by a 0.25 s gap.
        /// </summary>
        public IEnumerator ProcessTurn()
        {
            AnyEnemyDiedThisTurn = false;

            yield return CachedWaits.WaitForSeconds(0.25f);

            foreach (var enemy in EnemiesByProcessOrder)
            {
                if (enemy.PerformAttack())
                {
                    yield return CachedWaits.WaitForSeconds(0.5f);
                }
            }

            if (game.Player.Lives <= 0)
            {
                yield return CachedWaits.WaitForSeconds(1.0f);
                game.TriggerLoss();
                yield break;
            }

            foreach (var enemy in EnemiesByProcessOrder)
            {
                yield return enemy.PerformMove();
                yield return CachedWaits.WaitForSeconds(0.25f);
            }
            yield return CachedWaits.WaitForSeconds(0.5f);
        }

        Enemy CreateEnemy()
        {
            return new Enemy(game);
        }

        public IEnumerable<Enemy> EnemiesWithoutTrait(Trait trait)
        {
            return enemies.Where(enemy => !enemy.HasTrait(trait));
        }

        public void QueueDeath(Enemy enemy, Vector2Int direction)
        {
            dyingEnemies.Enqueue((enemy, direction));
        }

        /// <summary>
        /// The while loop also handles deaths queued while the queue is draining. Gold is paid only
        /// for gold-dropping enemies on a normal floor, and each enemy runs Die before going back
        /// to the pool. ProcessedDeaths fires even when nothing was queued.
        /// </summary>
        public void ProcessDeaths()
        {
            while (dyingEnemies.Any())
            {
                (var enemy, var direction) = dyingEnemies.Dequeue();

                if (enemy.DropsGold)
                {
                    if (game.IsFloorNormal)
                    {
                        game.LootManager.SpawnAndGatherBoardGold(enemy.Tile);
                    }
                }

                enemy.Die(direction);
                if (!enemy.Type.isObstacle)
                {
                    game.Player.KilledEnemy();
                }
                RemoveEnemy(enemy);
            }
            ProcessedDeaths?.Invoke();
        }

        /// <summary>
        /// Lists the enemies before any wait, and returns at once without pausing when none has
        /// on-cantrip traits. Each enemy's triggers run one after another, and a loss check
        /// follows.
        /// </summary>
        public IEnumerator TriggerOnCantripTraits()
        {
            var direction = Vector2Int.zero;

            var triggeredEnemies = EnemiesByProcessOrder.Where(enemy => enemy.HasAnyOnCantripTraits).ToList();
            if (!triggeredEnemies.Any())
            {
                yield break;
            }

            yield return CachedWaits.WaitForSeconds(0.3f);
            foreach (var enemy in triggeredEnemies)
            {
                yield return enemy.TriggerOnCantripTraits(direction);
            }

            if (game.Player.Lives <= 0)
            {
                yield return CachedWaits.WaitForSeconds(1.5f);
                game.TriggerLoss();
            }
        }
        /// <summary>
        /// GetDamaged goes around the vulnerability checks in GetAttacked and only queues deaths,
        /// so the set is not changed during the loop. ProcessDeaths then removes everything in one
        /// pass.
        /// </summary>
        internal void ClearObstacles()
        {
            foreach (var enemy in enemies)
            {
                enemy.GetDamaged(Vector2Int.zero);
            }
            ProcessDeaths();
        }
    }
}
