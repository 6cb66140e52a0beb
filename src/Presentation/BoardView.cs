/*
 * Keeps the board's visuals in step with the game model. Bind pairs each board tile with a scene
 * TileView by index, builds one parent transform per row, and subscribes to game, enemy, shop and
 * player events. Those handlers create or drop unit views in the two lookup tables, play particles
 * and sounds at tile positions, and tween the frame and stairs. The other handlers and methods
 * rely on those tables. Move previews also read the tile table. Update turns held directional
 * input into repeated keyboard or gamepad selection steps across the tiles, with a delay before
 * repeats.
 */
namespace Pawnbarian.Presentation
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;
    using DG.Tweening;
    using Goodies;
    using DG;
    using FMODUnity;
    using Core;

    public class BoardView : MonoBehaviour
    {
        [SerializeField]
        private List<GameObject> squareNotation;

        [SerializeField]
        private List<TileView> tileViews;

        [SerializeField]
        private Transform unitsParentTransform;

        /// <summary>
        /// Filled by Bind for every tile. Every effect handler reads it to turn a model tile into a
        /// world position.
        /// </summary>
        readonly Dictionary<Tile, TileView> viewsByTile = new Dictionary<Tile, TileView>();
        /// <summary>
        /// Holds the view of each unit currently on the board. It is filled by the spawn handlers
        /// and emptied by the removal handlers.
        /// </summary>
        readonly Dictionary<Unit, UnitView> viewsByUnit = new Dictionary<Unit, UnitView>();

        [SerializeField]
        private ParticleSystem blood;

        [SerializeField]
        private ParticleSystem sparks;

        [SerializeField]
        private ParticleSystem splash;

        [SerializeField]
        private ParticleSystem grasp;

        [SerializeField]
        private ParticleSystem exitPortal;

        [SerializeField]
        private ParticleSystem sparkWave;

        [SerializeField]
        private ParticleSystem purify;

        [SerializeField]
        private Transform arrow;

        [SerializeField]
        private Image outerFrame;

        private Game game;
        private Board board;
        private Player player;
        private Views views;

        private Guid sfxSplashAttack = new Guid("{f5ae3336-2c2c-4290-b888-d5f2b901a68f}");
        private Guid sfxExitPortal = new Guid("{b7bd48ab-d547-4ac9-b883-3e45b69d2bc0}");
        private Guid sfxPurify = new Guid("{12f5be73-594e-46f4-aabd-a453f0b50f06}");

        public Dictionary<Tile, TileView> ViewsByTile => viewsByTile;
        public Dictionary<Unit, UnitView> ViewsByUnit => viewsByUnit;

        public Transform[] UnitRows { get; private set; }
        [field: SerializeField]
        public EnemyViewPool EnemyViewPool { get; private set; }
        [field: SerializeField]
        public UpgradeItemViewPool UpgradeItemViewPool { get; private set; }
        [field: SerializeField]
        public LifeItemViewPool LifeItemViewPool { get; private set; }

        /// <summary>
        /// Must run once before anything else here: Update does nothing until game is set, and
        /// every handler depends on the tables filled here.
        /// </summary>
        public void Bind(Game game, Views views)
        {
            this.game = game;

            board = game.Board;
            player = game.Player;
            this.views = views;

            // Tiles and tileViews are paired purely by position in their lists, so the serialized
            // view list must follow the same order as board.Tiles.
            var tiles = board.Tiles.ToList();
            if (tileViews.Count != tiles.Count)
            {
                // A mismatch is only logged; the loop below still runs over the model's tile
                // count.
                Debug.LogError("Tile count mismatch", this);
            }
            for (var i = 0; i < tiles.Count; ++i)
            {
                var model = tiles[i];
                var view = tileViews[i];
                view.Bind(game, views, model);
                view.HandView = views.handView;
    
                viewsByTile[model] = view;
            }

            // Rows are created from the top down, so with a height of 8 the children become "Row
            // (7)" through "Row (0)", and row 0 is the last sibling. The array index is still the
            // model row.
            UnitRows = new Transform[board.Height];
            for (var rowInverted = 0; rowInverted < board.Height; ++rowInverted)
            {
                var row = board.Height - rowInverted - 1;
                var go = new GameObject($"Row ({row})");
                go.transform.parent = unitsParentTransform;
                go.transform.localPosition = Vector3.zero;
                go.transform.localScale = Vector3.one;

                UnitRows[row] = go.transform;
            }
            
            game.SpawnedPlayer += OnSpawnedPlayer;
            game.EnemyManager.SpawnedEnemy += OnSpawnedEnemy;
            game.EnemyManager.SpawnedEnemyFromSource += OnSpawnedEnemyFromSource;
            game.EnemyManager.RemovedEnemy += OnRemovedEnemy;
            game.EnemyManager.SpawnedWard += OnSpawnedWard;
            game.ShopManager.SpawnedLifeItem += OnSpawnedLifeItem;
            game.ShopManager.RemovedLifeItem += OnRemovedLifeItem;
            game.ShopManager.SpawnedUpgradeItem += OnSpawnedUpgradeItem;
            game.ShopManager.RemovedUpgradeItem += OnRemovedUpgradeItem;
            game.SwappingFloor += OnSwappingFloor;
            game.WonFloor += OnWonFloor;
            game.FinishedShopping += OnFinishedShopping;
            game.SpawnedVictoryFloor += OnSpawnedVictoryFloor;
            game.FinishedRun += OnFinishedRun;
            // The floor-start event's three arguments are ignored; only the frame colour changes.
            game.StartingFloor += (_, __, ___) => OnStartingFloor();
            game.StartingShopping += OnStartingShopping;

            // Called once here to apply the current setting before listening for later toggles.
            OnSquareNotationToggled();
            game.Board.SquareNotationToggled += OnSquareNotationToggled;
            game.Board.TriggeredSparkTraits += OnTriggeredSparkTraits;
        }

        private void OnSquareNotationToggled()
        {
            var on = game.Settings.ShowSquareNotation;
            foreach (var gameObject in squareNotation)
            {
                gameObject.SetActive(on);
            }
        }

        private void OnStartingShopping()
        {
            // Killing the running tween first keeps a quick shop-to-floor switch from having two
            // colour tweens fight over the frame.
            outerFrame.DOKill();
            outerFrame.DOColor(Colors.Gold, 1.0f);
        }

        private void OnStartingFloor()
        {
            outerFrame.DOKill();
            outerFrame.DOColor(Colors.Light, 1.0f);
        }

        private void OnSpawnedVictoryFloor()
        {
            exitPortal.Play();
        }

        private void OnFinishedShopping()
        {
            // StopEmitting lets particles already in flight finish instead of vanishing.
            exitPortal.Stop(withChildren: true, ParticleSystemStopBehavior.StopEmitting);
        }

        private void OnFinishedRun()
        {
            // Speeding up the existing particles fivefold and then bursting 50 more makes the
            // portal rush away while the player view fades out over 3 s.
            var velocityModule = exitPortal.velocityOverLifetime;
            velocityModule.speedModifierMultiplier = 5.0f;

            exitPortal.Stop(withChildren: true, ParticleSystemStopBehavior.StopEmitting);
            exitPortal.Emit(50);

            ViewsByUnit[player].Image.DOFade(0.0f, 3.0f);
            RuntimeManager.PlayOneShot(sfxExitPortal);
        }

        private void OnSwappingFloor()
        {
            // The old exit stairs are hidden. The entrance stairs appear at full opacity, wait 2
            // s, fade over 2 s, and are then deactivated.
            ViewsByTile[board.FloorExitTile].Stairs.gameObject.SetActive(false);
            
            var entranceStairs = ViewsByTile[board.FloorEntranceTile].Stairs;
            entranceStairs.gameObject.SetActive(true);
            entranceStairs.SetAlpha(1); ;
            entranceStairs.DOFade(0.0f, 2.0f).SetDelay(2.0f)
                .OnComplete(() =>
                    entranceStairs.gameObject.SetActive(false));
        }

        private void OnWonFloor()
        {
            var exitStairs = ViewsByTile[board.FloorExitTile].Stairs;
            exitStairs.gameObject.SetActive(true);
            exitStairs.SetAlpha(0.0f); ;
            // The stairs start invisible and fade in over 1 s after a 1 s delay.
            exitStairs.DOFade(1.0f, 1.0f).SetDelay(1.0f);
        }

        private void OnSpawnedPlayer(Player player)
        {
            var playerView = Instantiate(player.Type.ViewPrefab).GetComponent<PlayerView>();
            playerView.Initialize(this);
            playerView.Bind(views, player);

            // Damage, shield hits, splash attacks, grasps, purification and arrows of the player
            // all route to the shared particle systems below.
            player.GotDamaged += SplashBlood;
            player.GotHitInShield += CastSparks;
            player.SplashAttacked += ShowSplash;
            player.Grasped += ShowGrasp;
            player.PurifiedTile += OnPurifiedTile;
            player.ShotArrow += OnShotArrow;

            viewsByUnit[player] = playerView;
        }

        private void OnShotArrow(Tile source, Tile target)
        {
            var sourceView = viewsByTile[source];
            var targetView = viewsByTile[target];

            Vector3 start = sourceView.transform.position;
            Vector3 end = targetView.transform.position;

            // Stopping the previous flight first lets a new shot restart cleanly.
            arrow.gameObject.SetActive(false);
            arrow.DOKill();
            // The arrow starts one world unit behind the source, on the side away from the target.
            // It then flies to the target in 0.1 s.
            arrow.position = start - (end - start).normalized;
            arrow.gameObject.SetActive(true);

            var duration = 0.1f;
            arrow.DOMove(end, duration);

            var sfx = new Guid("{b9649d20-c6f6-4cb4-8fe1-7b553e924007}");
            RuntimeManager.PlayOneShot(sfx);
        }

        private void OnSpawnedEnemy(Enemy enemy)
        {
            // Views come from a pool, so Reset clears state left by an earlier enemy before it is
            // initialized and bound.
            var enemyView = EnemyViewPool.Pop();
            enemyView.Reset();
            enemyView.Initialize(this);
            enemyView.Bind(views, enemy);
            enemyView.Represent();
            enemyView.PopIn();

            // Splash is a flag set, so an enemy marked with both Blood and Sparks gets both
            // effects on damage.
            if (enemy.Type.Splash.HasFlag(SplashType.Blood))
            {
                enemy.GotDamaged += SplashBlood;   
            }

            if (enemy.Type.Splash.HasFlag(SplashType.Sparks))
            {
                enemy.GotDamaged += CastSparks;   
            }

            viewsByUnit[enemy] = enemyView;
        }

        private void OnSpawnedEnemyFromSource(Enemy enemy, Tile source)
        {
            // Expects the enemy's view to already be in viewsByUnit, so the plain spawn event must
            // fire before this one. The view is moved to the source tile and eases back to where
            // it was placed.
            var enemyView = viewsByUnit[enemy];
            var entrance = viewsByTile[source];
            var finalPosition = enemyView.transform.position;
            enemyView.transform.position = entrance.transform.position;
            enemyView.transform.DOMove(finalPosition, 0.5f).SetEase(Ease.OutBack);
        }

        private void OnSpawnedUpgradeItem(UpgradeItem item)
        {
            var itemView = UpgradeItemViewPool.Pop();
            itemView.Reset();
            itemView.Initialize(this);
            itemView.Bind(views, item);
            itemView.Represent();
            itemView.PopIn();

            // Upgrade items react to damage with sparks, while life items below bleed.
            item.GotDamaged += CastSparks;

            viewsByUnit[item] = itemView;
        }

        private void OnSpawnedLifeItem(LifeItem item)
        {
            var itemView = LifeItemViewPool.Pop();
            itemView.Reset();
            itemView.Initialize(this);
            itemView.Bind(views, item);
            itemView.Represent();
            itemView.PopIn();           

            item.GotDamaged += SplashBlood;

            viewsByUnit[item] = itemView;
        }

        private void OnRemovedEnemy(Enemy enemy)
        {
            viewsByUnit.Remove(enemy);

            // The same flag checks as in OnSpawnedEnemy, so exactly the handlers that were added
            // are removed.
            if (enemy.Type.Splash.HasFlag(SplashType.Blood))
            {
                enemy.GotDamaged -= SplashBlood;   
            }

            if (enemy.Type.Splash.HasFlag(SplashType.Sparks))
            {
                enemy.GotDamaged -= CastSparks;   
            }
        }

        private void OnSpawnedWard()
        {
            RuntimeManager.PlayOneShot(new Guid("{b8cd1d12-7054-4ef6-9c81-b86953fcd4ed}"));
        }

        private void OnRemovedUpgradeItem(UpgradeItem item)
        {
            viewsByUnit.Remove(item);

            item.GotDamaged -= CastSparks;
        }

        private void OnRemovedLifeItem(LifeItem item)
        {
            viewsByUnit.Remove(item);

            item.GotDamaged -= SplashBlood;
        }

        /// <summary>
        /// Asks each reachable tile to telegraph the move, with nearer rings starting first. The
        /// groups are returned so the caller can pass them to HidePlayerMoves later.
        /// </summary>
        public List<List<TileView>> PreviewPlayerMoves(Card card)
        {
            var targetsGroupedByDistance = TargetsGroupedByDistance(card);

            // Each ring starts 0.05 s after the previous one: rings at distances 1, 2 and 3 begin
            // at 0, 0.05 and 0.10 s.
            var wait = 0.0f;
            var increment = 0.05f;
            foreach (var targetsOnSameDistance in targetsGroupedByDistance)
            {
                foreach (var tile in targetsOnSameDistance)
                {
                    tile.TelegraphPlayerMove(wait);
                }
                wait += increment;
            }

            return targetsGroupedByDistance;
        }

        public List<List<TileView>> ShowPlayerMoves(Card card)
        {
            var targetsGroupedByDistance = TargetsGroupedByDistance(card);

            var wait = 0.0f;
            var increment = 0.05f;
            foreach (var targetsOnSameDistance in targetsGroupedByDistance)
            {
                foreach (var tile in targetsOnSameDistance)
                {
                    tile.MarkPlayerMove(wait);
                }
                wait += increment;
            }

            return targetsGroupedByDistance;
        }

        public void HidePlayerMoves(IEnumerable<List<TileView>> targetsGroupedByDistance)
        {
            // Hides the farthest ring first. Every tile is hidden with no delay, so the order
            // matters only within one frame.
            foreach (var targets in targetsGroupedByDistance.Reverse())
            {
                foreach (var target in targets)
                {
                    target.HidePlayerMove(0.0f);
                }
            }
        }

        private List<List<TileView>> TargetsGroupedByDistance(Card card)
        {
            // Moves are grouped by Chebyshev distance from the player and sorted nearest first.
            // For example, targets at (2,3) and (3,3) from a player at (2,2) are both distance 1,
            // and (4,4) is distance 2.
            return card.piece.PossibleMoves(board, player.Tile.Position)
                .GroupBy(position => position.ChebyshevDistanceTo(player.Tile.Position))
                .OrderBy(group => group.Key)
                .Select(group => group.Select(position => viewsByTile[board[position]]).ToList())
                .ToList();
        }

        private void SplashBlood(Unit source, Vector2Int direction)
        {
            // One shared emitter serves every unit: it is moved to the hit unit's tile and turned
            // so its up axis points along the hit direction.
            blood.transform.position = viewsByTile[source.Tile].transform.position;
            blood.transform.up = direction.ToVector3();
            blood.Emit(30);
        }

        private void CastSparks(Unit source, Vector2Int direction)
        {
            sparks.transform.position = viewsByTile[source.Tile].transform.position;
            sparks.transform.up = direction.ToVector3();
            sparks.Emit(30);
        }

        private void ShowGrasp(Unit source, Vector2Int direction)
        {
            grasp.transform.position = viewsByTile[source.Tile].transform.position;
            grasp.transform.up = direction.ToVector3();
            grasp.Emit(10);
        }

        private void OnTriggeredSparkTraits(Tile tile)
        {
            sparkWave.transform.position = viewsByTile[tile].transform.position;
            sparkWave.Emit(10);
        }

        private void ShowSplash(Tile source, Vector2Int[] directions)
        {
            StartCoroutine(ShowSplashCoroutine(source, directions));
        }

        /// <summary>
        /// Emits one particle per direction, 0.05 s apart, turning the shared emitter each time.
        /// Its position is set once at the start.
        /// </summary>
        private IEnumerator ShowSplashCoroutine(Tile source, Vector2Int[] directions)
        {
            splash.transform.position = viewsByTile[source].transform.position;

            RuntimeManager.PlayOneShot(sfxSplashAttack);
            foreach (var direction in directions)
            {
                splash.transform.forward = direction.ToVector3();
                splash.Emit(1);
                yield return CachedWaits.WaitForSeconds(0.05f);
            }
        }

        private void OnPurifiedTile()
        {
            RuntimeManager.PlayOneShot(sfxPurify);

            purify.transform.position = viewsByTile[game.Player.Tile].transform.position;
            purify.Emit(1);
        }

        readonly float pi18 = Mathf.PI * 1f/ 8f;
        readonly float pi38 = Mathf.PI * 3f/ 8f;
        readonly float pi58 = Mathf.PI * 5f/ 8f;
        readonly float pi78 = Mathf.PI * 7f/ 8f;
        
        const float moveRepeatDelay = 0.2f;
        const float moveRepeatRate = 0.1f;
        bool isAfterDelay = false;
        float timer = 0.0f;

        /// <summary>
        /// Once Bind has run, reads the move action each frame. Releasing input resets the timer,
        /// so the next press steps right away.
        /// </summary>
        void Update()
        {
            if (game == null)
            {
                return;
            }

            var movement = game.inputActions.Main.Move.ReadValue<Vector2>();
            if (movement == Vector2.zero)
            {
                ResetMovement();
                return;
            }

            // The first step fires at once, the next after 0.2 s, then every 0.1 s: holding for
            // 0.5 s steps at about 0, 0.2, 0.3, 0.4 and 0.5 s.
            timer -= Time.deltaTime;
            if (timer <= 0.0f)
            {
                Move(movement);

                if (isAfterDelay)
                {
                    timer = moveRepeatRate;
                }
                else
                {
                    timer = moveRepeatDelay;
                    isAfterDelay = true;
                }
            }
        }

        void ResetMovement()
        {
            isAfterDelay = false;
            timer = 0.0f;
        }

        void Move(Vector2 movement)
        {
            // Atan2 with x and y swapped measures the angle from straight up, positive toward +x.
            // Its absolute value is then binned into eight directions using the π/8 boundaries.
            var atan2 = Mathf.Atan2(movement.x, movement.y);
            var atan2Abs = Mathf.Abs(atan2);
            var sign = (int)Mathf.Sign(atan2);

            // Horizontal movement applies between 22.5° and 157.5° from up. For input (1,1), atan2
            // is about 0.785, which is past π/8 and below 3π/8, giving (1,1). For input (0,-1),
            // the angle is π, giving (0,-1).
            var x = (pi18 < atan2Abs) && (atan2Abs < pi78) ? 1 : 0;
            x *= sign;

            var y = 0;
            if (atan2Abs < pi38)
            {
                y = 1;
            }
            else if (atan2Abs > pi58)
            {
                y = -1;
            }

            var eventSystem = EventSystem.current;
            var vector = new Vector2Int(x, y);
            var selectedTileView = eventSystem.currentSelectedGameObject?.GetComponent<TileView>();
            // Steps start from the selected tile when a tile is selected, otherwise from the
            // player's tile.
            var currentTile = selectedTileView == null ? game.Player.Tile : selectedTileView.Tile;
            var newPosition = currentTile.Position + vector;

            if (board.IsInbounds(newPosition))
            {
                var newTile = board[newPosition];
                var newTileView = ViewsByTile[newTile];
                eventSystem.SetSelectedGameObject(newTileView.gameObject);
            }
            else
            {
                // Stepping off the board clears the repeat state. Update then sets the 0.2 s
                // initial delay again instead of the 0.1 s repeat.
                ResetMovement();
            }
        }
    }
}
