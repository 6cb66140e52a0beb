namespace Pawnbarian
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using Goodies;
    using Pawnbarian.Core;
    using Pawnbarian.Presentation;
    using UnityEngine;
    using UnityEngine.InputSystem;
    using UnityEngine.SceneManagement;

    /// <summary>
    /// The class the engine starts: it owns the services, the data, the saved progress and the
    /// run, which it plays floor by floor as one coroutine.
    /// </summary>
    public class Game : MonoBehaviour
    {
        public enum GameState
        {
            Fighting,
            Shopping,
            Losing,
        }

        /// <summary>
        /// What a continued run needs: the selections, the floor, the seed and the player's state.
        /// </summary>
        [Serializable]
        public class RunSaveData
        {
            public string playerTypeId;
            public string dungeonId;
            public int chain;
            public int floorIndex;
            public int seed;
            public GameState state;
            public int gold;
            public int lives;
            public int maxLives;
            public int totalKills;
            public int totalTurns;
            public int totalDamageTaken;
            public int totalDamageShielded;
            /// <summary>
            /// One entry per decklist card, in the decklist's order.
            /// </summary>
            public List<CardSaveData> decklist = new List<CardSaveData>();

            public override string ToString()
            {
                return playerTypeId.Localized() + Strings.AppropriateDash + dungeonId.Localized() + Strings.AppropriateDash
                    + $"Chain/{chain}".Localized() + Strings.AppropriateDash + "Main/Floor".Localized() + Strings.SpaceIfApplicable + (floorIndex + 1);
            }
        }

        [Serializable]
        public class CardSaveData
        {
            public List<string> upgrades = new List<string>();
        }

        [Serializable]
        public class ProgressSaveData
        {
            public List<CharacterProgress> characters = new List<CharacterProgress>();
        }

        /// <summary>
        /// One hero's conquests: the highest chain at which each dungeon was conquered.
        /// </summary>
        [Serializable]
        public class CharacterProgress
        {
            public string id;
            public List<DungeonProgress> dungeons = new List<DungeonProgress>();
        }

        [Serializable]
        public class DungeonProgress
        {
            public string id;
            public int maxChain;
        }

        public static Game instance;

        /// <summary>
        /// The scene's views; a host with no scene runs the game without them.
        /// </summary>
        [SerializeField] private Views views;

        public bool isDemo;
        public bool isFirstLaunch;
        public IAP iap;
        public EnemyType ward;
        public InputActions inputActions;
        public Dictionary<string, InputAction> rebindableInputActionByName = new Dictionary<string, InputAction>();

        private SaveManager saveManager;
        private readonly Queue<IEnumerator> midTurnTriggers = new Queue<IEnumerator>();
        private bool isFloorWon;
        private int seed;

        public Settings Settings { get; private set; }
        public Board Board { get; private set; }
        public Player Player { get; private set; }
        public EnemyManager EnemyManager { get; private set; }
        public ShopManager ShopManager { get; private set; }
        public LootManager LootManager { get; private set; }
        public Tutorial Tutorial { get; private set; }
        public System.Random GameplayRandom { get; private set; }

        public List<PlayerType> PlayerTypes { get; private set; }
        public List<Dungeon> Dungeons { get; private set; }
        public string PlayerTypeId { get; set; }
        public PlayerType PlayerType => PlayerTypes.Find(playerType => playerType.Id == PlayerTypeId);
        public string DungeonId { get; set; }
        public Dungeon Dungeon => Dungeons.Find(dungeon => dungeon.Id == DungeonId);
        public int ChainLevel { get; set; }
        public int MaxChainLevel => 10;

        public int FloorIndex { get; private set; }
        public GameState State { get; private set; }
        /// <summary>
        /// Between two regular floors the shop is open; after the last one, and after each
        /// gauntlet floor, the victory floor offers the portal instead.
        /// </summary>
        public bool IsShop => State == GameState.Shopping && FloorIndex < Dungeon.FloorCount;
        public bool IsVictoryFloor => State == GameState.Shopping && FloorIndex >= Dungeon.FloorCount;
        /// <summary>
        /// A floor is normal when a shop follows it; the last floor and the gauntlet give no gold.
        /// </summary>
        public bool IsFloorNormal => FloorIndex < Dungeon.FloorCount - 1;
        public bool IsSupporter { get; private set; }
        public bool IsTutorialLocked { get; set; }
        public bool IsProcessingMidTurnTriggers { get; set; }
        public List<string> Languages => FindObjectOfType<LeanLanguageLoader>()?.Languages;

        public ProgressSaveData ProgressData { get; private set; }
        public RunSaveData RunData { get; private set; }
        public bool RunDataExists => RunData != null;

        public event Action StartingGame;
        public event Action<Dungeon, int, bool> StartingFloor;
        public event Action StartedFloor;
        public event Action WonFloor;
        public event Action SwappingFloor;
        public event Action StartingShopping;
        public event Action FinishedShopping;
        public event Action SpawnedVictoryFloor;
        public event Action FinishedRun;
        public event Action WonGame;
        public event Action LostGame;
        public event Action<Player> SpawnedPlayer;
        public event Action<bool> StartedAllowingExtraActions;
        public event Action<bool> StoppedAllowingExtraActions;
        public event Action<string, int, int> UnlockedChain;
        public event Action UnlockedCharacter;
        public event Action<string, int> ConqueredChain;
        public event Action Quitting;
        public event Action ConfirmedSupporterColor;

        private void Awake()
        {
            instance = this;
            Settings = new Settings();
            saveManager = new SaveManager(this);

            inputActions = new InputActions();
            foreach (var action in inputActions.Main.Rebindable)
            {
                rebindableInputActionByName[action.name] = action;
            }
            Settings.LoadKeys();

            iap = new IAP();
            // One board for the scene: the settings screen toggles its notation before a run.
            Board = new Board(this, 5, 5);

            // Heroes unlock in the order of their asset names, and the tutorial comes first.
            PlayerTypes = Resources.LoadAll<PlayerType>(nameof(PlayerType)).ToList();
            Dungeons = Resources.LoadAll<Dungeon>(nameof(Dungeon)).OrderBy(dungeon => !dungeon.isTutorial).ToList();
            ward = Resources.Load<EnemyType>("EnemyType/Ward");

            isFirstLaunch = !saveManager.TryLoadProgress(out var progressData);
            ProgressData = progressData ?? new ProgressSaveData();
            RunData = saveManager.TryLoadRun(out var runData) ? runData : null;

            PlayerTypeId = Settings.SelectedCharacter;
            DungeonId = Settings.SelectedDungeon;
            ChainLevel = Settings.SelectedChain;

            SteamAchievements.Bind(this);
            Settings.SetFPSMode();
            inputActions.Enable();
        }

        private void Start()
        {
            // A restart into a dungeon starts the restarter's run at once.
            var restarter = GameRestarter.instance;
            if (restarter == null || restarter.restartTarget != RestartTarget.Dungeon) return;

            PlayerTypeId = restarter.playerTypeId;
            DungeonId = restarter.dungeonId;
            ChainLevel = restarter.chain;
            StartGame(false);
        }

        /// <summary>
        /// Keeps the selections in the restarter, which outlives the reload, and reloads the
        /// scene, so that the new Game and menus open on the target.
        /// </summary>
        public void Restart(RestartTarget target)
        {
            var restarter = GameRestarter.instance != null ? GameRestarter.instance : new GameObject(nameof(GameRestarter)).AddComponent<GameRestarter>();
            restarter.restartTarget = target;
            restarter.playerTypeId = PlayerTypeId;
            restarter.dungeonId = DungeonId;
            restarter.chain = ChainLevel;
            SceneManager.LoadScene(0);
        }

        /// <summary>
        /// A reloaded scene's actions would still run the destroyed views' handlers.
        /// </summary>
        private void OnDestroy()
        {
            inputActions.Disable();
        }

        private void OnApplicationQuit()
        {
            Quitting?.Invoke();
        }

        /// <summary>
        /// Starts a new run, or with isContinuing the saved one. A new run backs up and replaces
        /// any saved run.
        /// </summary>
        public void StartGame(bool isContinuing)
        {
            if (isContinuing)
            {
                PlayerTypeId = RunData.playerTypeId;
                DungeonId = RunData.dungeonId;
                ChainLevel = RunData.chain;
                FloorIndex = RunData.floorIndex;
                seed = RunData.seed;
            }
            else
            {
                saveManager.BackupRun();
                saveManager.DeleteRun();
                RunData = null;
                FloorIndex = 0;
                seed = Environment.TickCount;
            }

            State = GameState.Fighting;
            GameplayRandom = new System.Random(seed);
            Player = new Player(this, PlayerType, RunData);
            EnemyManager = new EnemyManager(this);
            ShopManager = new ShopManager(this);
            LootManager = new LootManager(this);
            Tutorial = Dungeon.isTutorial ? new Tutorial(this) : null;

            if (views != null)
            {
                views.Bind(this);
            }
            else
            {
                BindWithoutViews();
            }

            GameSound.instance?.SetGameState(GameSound.State.Game);
            StartingGame?.Invoke();
            SpawnedPlayer?.Invoke(Player);
            Player.Place(Board.FloorEntranceTile);
            StartCoroutine(Player.PrepareGame(1f));

            var isShopping = isContinuing && RunData.state == GameState.Shopping;
            StartCoroutine(PlayRun(isShopping));
        }

        public void ContinueGame()
        {
            StartGame(true);
        }

        /// <summary>
        /// The enemy views hand each attack to the player, and the loot bar credits each gathered
        /// piece after its animation. Without views both happen here at once.
        /// </summary>
        private void BindWithoutViews()
        {
            var boundEnemies = new HashSet<Enemy>();
            EnemyManager.SpawnedEnemy += enemy =>
            {
                if (!boundEnemies.Add(enemy)) return;
                enemy.Attacked += (player, delay) => player.GetAttacked(enemy.Tile.Position, StartCoroutine(Wait(delay)));
            };
            LootManager.GatheredPiece += LootManager.Gain;
        }

        private IEnumerator Wait(float seconds)
        {
            yield return CachedWaits.WaitForSeconds(seconds);
        }

        private IEnumerator PlayRun(bool isShopping)
        {
            var isGameStart = true;
            while (true)
            {
                if (!isShopping)
                {
                    yield return PlayFloor(isGameStart);
                    if (State == GameState.Losing) yield break;
                    FloorIndex++;
                }
                isGameStart = false;

                var isNewVictoryFloor = !isShopping && FloorIndex == Dungeon.FloorCount;
                isShopping = false;
                yield return Shop(isNewVictoryFloor);
                if (Player.Tile == Board.RunExitTile)
                {
                    FinishedRun?.Invoke();
                    WonGame?.Invoke();
                    saveManager.DeleteRun();
                    RunData = null;
                    yield break;
                }
            }
        }

        /// <summary>
        /// One floor: each round the enemies act, the blight hits, the player plays a turn and one
        /// loot piece is lost, until a win or a loss.
        /// </summary>
        private IEnumerator PlayFloor(bool isGameStart)
        {
            State = GameState.Fighting;
            isFloorWon = false;
            // Each floor reseeds from the run's seed, so a continued floor plays as it first did.
            GameplayRandom = new System.Random(seed + FloorIndex);
            StartingFloor?.Invoke(Dungeon, FloorIndex, isGameStart);
            if (!isGameStart)
            {
                SwappingFloor?.Invoke();
                Player.Move(Board.FloorEntranceTile);
            }

            Player.Deck.Shuffle(GameplayRandom);
            Player.ResetCharges();
            var floor = Dungeon.GetFloor(FloorIndex);
            EnemyManager.SpawnFloorEnemies(floor);
            LootManager.SpawnFloorLoot(floor, FloorIndex);
            StartedFloor?.Invoke();
            SaveRun();
            yield return WaitForTutorial();
            StartedAllowingExtraActions?.Invoke(isGameStart);

            var isFirstTurn = true;
            while (true)
            {
                yield return EnemyManager.ProcessTurn();
                if (State == GameState.Losing) yield break;
                yield return Board.ProcessTurn(isFirstTurn);
                isFirstTurn = false;
                yield return Player.ProcessFightingTurn();
                if (State == GameState.Losing) yield break;
                yield return WaitForTutorial();
                if (isFloorWon) break;
                LootManager.PopLast();
            }

            StoppedAllowingExtraActions?.Invoke(false);
            // The whole decklist is back in the deck for the shop, which offers upgrades from it.
            Player.ResetDeck();
            yield return LootManager.GatherLoot();
            State = GameState.Shopping;
            EnemyManager.ClearObstacles();
            Board.ClearBlight();
        }

        /// <summary>
        /// The shop between floors, or the victory floor, until the player takes the stairs or
        /// the portal.
        /// </summary>
        private IEnumerator Shop(bool isNewVictoryFloor)
        {
            State = GameState.Shopping;
            if (isNewVictoryFloor)
            {
                ConquerDungeon();
            }
            StartingShopping?.Invoke();
            SaveRun();
            yield return WaitForTutorial();
            if (IsShop)
            {
                yield return ShopManager.SpawnItems();
            }
            else
            {
                Player.HealAllLives();
                SpawnedVictoryFloor?.Invoke();
                yield return WaitForTutorial();
            }

            yield return Player.ProcessShopping();
            ShopManager.ClearItems();
            FinishedShopping?.Invoke();
        }

        /// <summary>
        /// Saves the run as it stands, and keeps it as the run a menu would offer to continue.
        /// </summary>
        private void SaveRun()
        {
            saveManager.SaveRun(State);
            RunData = ToRunSaveData(State);
        }

        private IEnumerator WaitForTutorial()
        {
            while (IsTutorialLocked)
            {
                yield return null;
            }
        }

        /// <summary>
        /// Records the conquest and saves it. Chains unlock one at a time: the next chain opens
        /// when the highest one opened is conquered. A hero unlocks when the hero before it has
        /// conquered a dungeon.
        /// </summary>
        private void ConquerDungeon()
        {
            var oldMaxChain = MaxChainAvailable();
            var nextHeroIndex = PlayerTypes.IndexOf(PlayerType) + 1;
            var nextHero = nextHeroIndex < PlayerTypes.Count ? PlayerTypes[nextHeroIndex].Id : null;
            var wasNextHeroUnlocked = nextHero == null || IsCharacterUnlocked(nextHero);

            var progress = GetProgress(PlayerTypeId);
            if (progress == null)
            {
                progress = new CharacterProgress { id = PlayerTypeId };
                ProgressData.characters.Add(progress);
            }
            var dungeonProgress = progress.dungeons.Find(entry => entry.id == DungeonId);
            if (dungeonProgress == null)
            {
                progress.dungeons.Add(new DungeonProgress { id = DungeonId, maxChain = ChainLevel });
            }
            else
            {
                dungeonProgress.maxChain = Math.Max(dungeonProgress.maxChain, ChainLevel);
            }
            saveManager.SaveProgress();

            if (!Dungeon.isTutorial)
            {
                ConqueredChain?.Invoke(PlayerTypeId, ChainLevel);
            }
            if (MaxChainAvailable() > oldMaxChain)
            {
                UnlockedChain?.Invoke(PlayerTypeId, oldMaxChain, MaxChainAvailable());
            }
            if (!wasNextHeroUnlocked && IsCharacterUnlocked(nextHero))
            {
                UnlockedCharacter?.Invoke();
            }
        }

        public bool TryTriggerWin()
        {
            if (State != GameState.Fighting || EnemyManager.EnemiesCount > 0) return false;
            if (!isFloorWon)
            {
                isFloorWon = true;
                WonFloor?.Invoke();
            }
            return true;
        }

        /// <summary>
        /// Sets Losing at once, so callers see the loss as soon as this returns.
        /// </summary>
        public void TriggerLoss()
        {
            if (State == GameState.Losing) return;
            State = GameState.Losing;
            StoppedAllowingExtraActions?.Invoke(false);
            LostGame?.Invoke();
            saveManager.DeleteRun();
            RunData = null;
            saveManager.SaveProgress();
        }

        public void QueueMidTurnTrigger(IEnumerator trigger)
        {
            midTurnTriggers.Enqueue(trigger);
        }

        /// <summary>
        /// Runs the queued triggers in order, then purifies the player's tile when asked.
        /// </summary>
        public IEnumerator ProcessMidTurnTriggers(bool purify)
        {
            IsProcessingMidTurnTriggers = true;
            while (midTurnTriggers.Count > 0)
            {
                yield return midTurnTriggers.Dequeue();
            }
            if (purify)
            {
                Player.PurifyTile();
            }
            IsProcessingMidTurnTriggers = false;
        }

        public void SetSupporterColor()
        {
            IsSupporter = true;
            ConfirmedSupporterColor?.Invoke();
        }

        public RunSaveData ToRunSaveData(GameState state)
        {
            return new RunSaveData
            {
                playerTypeId = PlayerTypeId,
                dungeonId = DungeonId,
                chain = ChainLevel,
                floorIndex = FloorIndex,
                seed = seed,
                state = state,
                // Coins still flying to the loot bar are the player's too.
                gold = Player.Gold + LootManager.VirtualGold,
                lives = Player.Lives,
                maxLives = Player.MaxLives,
                totalKills = Player.TotalKills,
                totalTurns = Player.TotalTurns,
                totalDamageTaken = Player.TotalDamageTaken,
                totalDamageShielded = Player.TotalDamageShielded,
                decklist = Player.Decklist.Select(card => new CardSaveData { upgrades = card.Upgrades.Select(upgrade => upgrade.ToString()).ToList() }).ToList(),
            };
        }

        public string ToRunString() => ToRunSaveData(State).ToString();

        private CharacterProgress GetProgress(string playerTypeId) => ProgressData.characters.Find(entry => entry.id == playerTypeId);

        private bool IsConqueredByAnyone(Dungeon dungeon) => ProgressData.characters.Any(entry => entry.dungeons.Any(conquest => conquest.id == dungeon.Id));

        public bool IsCharacterUnlocked(string playerTypeId)
        {
            var index = PlayerTypes.FindIndex(playerType => playerType.Id == playerTypeId);
            return index <= 0 || MaxChainConquered(PlayerTypes[index - 1]) >= 0;
        }

        /// <summary>
        /// The tutorial is always open; each other dungeon opens once the one before it has been
        /// conquered by any hero.
        /// </summary>
        public IEnumerable<Dungeon> GetAvailableDungeons() => Dungeons.Where((dungeon, index) => index == 0 || IsConqueredByAnyone(Dungeons[index - 1]));

        public int MaxChainAvailable() => Math.Min(MaxChainConquered(PlayerType) + 1, MaxChainLevel);

        public bool IsChainAvailable(int chain) => chain <= MaxChainAvailable();

        public int MaxChainConquered(PlayerType playerType) => MaxChainConquered(GetProgress(playerType.Id));

        /// <summary>
        /// The highest chain at which the hero conquered a dungeon other than the tutorial, or -1.
        /// </summary>
        public int MaxChainConquered(CharacterProgress progress)
        {
            if (progress == null) return -1;
            return progress.dungeons
                .Where(conquest => Dungeons.Any(dungeon => dungeon.Id == conquest.id && !dungeon.isTutorial))
                .Select(conquest => conquest.maxChain)
                .DefaultIfEmpty(-1)
                .Max();
        }

        public bool IsChainConquered(PlayerType playerType, int chain) => chain <= MaxChainConquered(playerType);

        public bool IsDungeonConquered(PlayerType playerType, int chain, Dungeon dungeon)
        {
            var conquest = GetProgress(playerType.Id)?.dungeons.Find(entry => entry.id == dungeon.Id);
            return conquest != null && conquest.maxChain >= chain;
        }
    }
}
