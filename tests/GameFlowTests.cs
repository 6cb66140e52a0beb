/*
 * Tests that play a run from start to finish through the same Game and Player calls the screens
 * use: starting and saving, playing cards, ending turns, hero actions, the shop, conquering the
 * dungeon, losing, the tutorial and restarting. Most tests start through Engine.Start and advance
 * frames with Engine.RunUntil or WaitForTurn until the state they check has settled. Save files
 * are checked in a per-test folder, and events are recorded into lists so their order can be
 * asserted. ConquerCrypt and PlayToEmptySquare are shared drivers: one wins every floor and passes
 * each shop, and the other makes any legal move onto an empty square.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Pawnbarian;
using Pawnbarian.Core;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

/// <summary>
/// The run's jobs, driven as the screens drive Game and Player.
/// </summary>
public class GameFlowTests
{
	/// <summary>
	/// Wins each floor in turn and takes the stairs whenever a shop opened, so after FloorCount
	/// wins the run should be standing on the victory floor.
	/// </summary>
	static void ConquerCrypt(Game game)
	{
		for (var floor = 0; floor < game.Dungeon.FloorCount; floor++)
		{
			CoreRun.WinFloor(game);
			if (game.IsShop)
			{
				CoreRun.TakeStairs(game);
			}
		}
		Assert.True(game.IsVictoryFloor);
	}

	/// <summary>
	/// Plays a card in hand onto an empty square it reaches.
	/// </summary>
	static void PlayToEmptySquare(Game game)
	{
		// Pairs every card in hand with each square its piece reaches from the player's square and
		// takes the first pair whose square is empty; First throws if no such move exists.
		var (card, square) = game.Player.Hand
			.SelectMany(c => c.piece.PossibleMoves(game.Board, game.Player.Tile.Position).Select(p => (c, p)))
			.First(move => game.Board[move.p].Unit == null);
		game.Player.PlayCard(card, game.Board[square]);
	}

	[Fact]
	public void NewRunStartsOnTheFirstFloorAndIsSaved()
	{
		// A dedicated folder lets the test look for run.json directly.
		var folder = Engine.NewFolder();
		var game = Engine.Start(saveFolder: folder);
		Assert.Equal(0, game.FloorIndex);
		Assert.Equal(Game.GameState.Fighting, game.State);
		Assert.Same(game.Board.FloorEntranceTile, game.Player.Tile);
		Assert.Equal(3, game.Player.Hand.Count);
		Assert.Equal(2, game.Player.Moves);
		Assert.True(game.EnemyManager.EnemiesCount > 0);
		// The enemies have moved once and telegraph their attacks.
		Assert.Contains(game.Board.Tiles, tile => tile.AttackSources.Count > 0);
		Assert.True(File.Exists(Path.Combine(folder, "run.json")));
		Assert.True(game.RunDataExists);
	}

	[Fact]
	public void PlayingACardCapturesMovesAndSpendsAMove()
	{
		var game = Engine.Start();
		var player = game.Player;
		// The grunt left at (4,4) keeps the floor from being cleared when the grunt spawned at
		// (2,1) is captured, so the state should still be Fighting afterwards.
		Engine.OnlyEnemy(game, "Grunt", 4, 4);
		game.EnemyManager.SpawnEnemy(Engine.Asset<EnemyType>("EnemyType/Grunt"), game.Board[2, 1]);
		// Swapping the first hand card to a king makes the capture at (2,1) a legal move.
		var king = Engine.HandCard(game, "ChessKing");
		var kills = player.TotalKills;

		player.PlayCard(king, game.Board[2, 1]);
		Assert.Same(game.Board[2, 1], player.Tile);
		Assert.Same(player, game.Board[2, 1].Unit);
		// Moving onto the enemy's square counts as a kill, and the single play spends one of the
		// two moves.
		Assert.Equal(kills + 1, player.TotalKills);
		Assert.Equal(1, player.Moves);
		Assert.DoesNotContain(king, player.Hand);
		Assert.Contains(king, player.Discarded);
		Assert.Equal(Game.GameState.Fighting, game.State);
	}

	[Fact]
	public void EndingTheTurnLetsTheEnemiesActAndStartsTheNext()
	{
		var game = Engine.Start();
		var player = game.Player;
		// Skipping sets moves to zero and closes input until the enemies have acted.
		player.SkipTurn();
		Assert.Equal(0, player.Moves);
		Assert.False(player.IsAcceptingInput);
		Engine.WaitForTurn(game);
		// Loot started at Gold + 1 pieces, crystal included, so losing one piece leaves exactly
		// Gold pieces.
		Assert.Equal(2, player.TotalTurns);
		Assert.Equal(2, player.Moves);
		Assert.Equal(3, player.Hand.Count);
		// One loot piece is lost each round.
		Assert.Equal(game.LootManager.Gold, game.LootManager.FloorLoot.Count);
	}

	[Fact]
	public void HeroActionSpendsTheShogunsChargesAndTheTurnGoesOn()
	{
		var game = Engine.Start("Shogun");
		var player = game.Player;
		// Each kill of the floor's three enemies is a charge.
		Engine.OnlyEnemy(game, "Grunt", 4, 4);
		Assert.Equal(3, player.Charges);

		// Spending the charges closes input while the action resolves, and the wait below allows
		// it 3 seconds to reopen.
		player.ConsumeCharges();
		Assert.False(player.IsAcceptingInput);
		Assert.True(Engine.RunUntil(() => player.IsAcceptingInput && !game.IsProcessingMidTurnTriggers, 3f));
		Assert.Equal(0, player.Charges);
		// The three charges are spent into one shield, and moves and the turn count stay as they
		// were.
		Assert.Equal(1, player.Shields);
		// Three charges reach the cantrip: no move is spent.
		Assert.Equal(2, player.Moves);
		Assert.Equal(1, player.TotalTurns);
	}

	[Fact]
	public void WinningAFloorOpensTheShopWhereAnUpgradeIsBoughtAndTheStairsLeadOn()
	{
		var game = Engine.Start();
		var player = game.Player;
		var gold = player.Gold;
		CoreRun.WinFloor(game);
		Assert.True(game.IsShop);
		// The shop already counts as floor 1, and the stairs below keep that index while starting
		// the fight.
		Assert.Equal(1, game.FloorIndex);
		Assert.True(player.Gold > gold);
		var items = game.Board.Tiles.Select(tile => tile.Unit).OfType<ShopItem>().ToList();
		Assert.Single(items.OfType<LifeItem>());
		// Every card of the decklist can be offered an upgrade, five at most.
		Assert.Equal(5, items.OfType<UpgradeItem>().Count());

		// Bought by moving onto it with a king that walks there.
		var item = items.OfType<UpgradeItem>().OrderBy(i => i.Cost).First();
		// The cheapest offer must be affordable for WalkTo to buy it.
		Assert.True(item.Cost <= player.Gold);
		CoreRun.WalkTo(game, item.Tile.Position);
		Assert.True(item.Card.HasUpgrade(item.Upgrade));
		Assert.DoesNotContain(game.Board.Tiles, tile => tile.Unit == item);

		CoreRun.TakeStairs(game);
		Assert.Equal(Game.GameState.Fighting, game.State);
		Assert.Equal(1, game.FloorIndex);
		Assert.Same(game.Board.FloorEntranceTile, player.Tile);
		Assert.DoesNotContain(game.Board.Tiles, tile => tile.Unit is ShopItem);
	}

	[Fact]
	public void ConqueringTheDungeonRecordsProgressAndThePortalEndsTheRun()
	{
		var folder = Engine.NewFolder();
		var game = Engine.Start(saveFolder: folder);
		var events = new List<string>();
		// These handlers record each progress event so that both the order and the absence of
		// "won" before the exit can be checked.
		game.ConqueredChain += (hero, chain) => events.Add($"conquered {chain}");
		game.UnlockedChain += (hero, oldChain, newChain) => events.Add($"chain {oldChain}->{newChain}");
		game.UnlockedCharacter += () => events.Add("hero");
		game.SpawnedVictoryFloor += () => events.Add("victory floor");
		game.WonGame += () => events.Add("won");

		ConquerCrypt(game);
		// Conquest at chain 0 unlocks chain 1 and a hero before the victory floor is spawned;
		// "won" is not in the list yet.
		Assert.Equal(new[] { "conquered 0", "chain 0->1", "hero", "victory floor" }, events);
		Assert.True(game.IsDungeonConquered(game.PlayerType, 0, game.Dungeon));
		Assert.True(game.IsCharacterUnlocked("PlayerType/Ranger"));

		// Walking onto the run's exit tile ends the run, and RunUntil waits for the won event.
		CoreRun.WalkTo(game, game.Board.RunExitTile.Position);
		Assert.True(Engine.RunUntil(() => events.Contains("won")));
		// A won run deletes its save, and the global win and chain statistics and the chain
		// achievement are recorded.
		Assert.False(File.Exists(Path.Combine(folder, "run.json")));
		Assert.Equal(1, Steamworks.SteamUserStats.Stats["global_wins"]);
		Assert.Equal(0, Steamworks.SteamUserStats.Stats["chain_PlayerType/Pawnbarian"]);
		Assert.Contains("chain_0_PlayerType/Pawnbarian", Steamworks.SteamUserStats.Achievements);

		// After a restart the conquest still counts.
		game = Engine.Load(folder);
		// A freshly loaded Game on the same folder has no run to resume, but the conquest of chain
		// 0 and access to chain 1 remain.
		Assert.False(game.RunDataExists);
		Assert.False(game.isFirstLaunch);
		Assert.Equal(0, game.MaxChainConquered(Engine.Asset<PlayerType>("PlayerType/Pawnbarian")));
		Assert.True(game.IsChainAvailable(1));
	}

	[Fact]
	public void TheVictoryFloorsStairsLeadIntoTheGauntlet()
	{
		var game = Engine.Start();
		var floors = new List<int>();
		// Attached after the first floor has started, so the list holds only the floors entered
		// later: two through the shop stairs and the gauntlet through the victory floor's stairs.
		game.StartingFloor += (dungeon, floor, isGameStart) => floors.Add(floor);
		ConquerCrypt(game);
		CoreRun.TakeStairs(game);
		Assert.Equal(new[] { 1, 2, 3 }, floors);
		Assert.Equal(Game.GameState.Fighting, game.State);
		Assert.False(game.IsFloorNormal);
		Assert.Empty(game.LootManager.FloorLoot);
		// Entering the gauntlet bumps its counter for this dungeon and keeps a run save.
		Assert.Equal(1, Steamworks.SteamUserStats.Stats["gauntlet_Dungeon/Crypt"]);
		Assert.True(game.RunDataExists);
	}

	[Fact]
	public void LosingEndsTheRunAndDeletesItsSave()
	{
		var folder = Engine.NewFolder();
		var game = Engine.Start(saveFolder: folder);
		var lost = 0;
		game.LostGame += () => lost++;
		// The Rock stands in for the floor's enemies; blight layers equal to the remaining lives
		// then drain every life in one enemy turn.
		Engine.OnlyEnemy(game, "Rock", 0, 4);
		// Blight on the player's square hits once per layer after the enemies' turn.
		for (var i = 0; i < game.Player.Lives; i++) game.Player.Tile.AddBlight();
		game.Player.SkipTurn();
		Assert.True(Engine.RunUntil(() => game.State == Game.GameState.Losing));
		// Extra frames let LostGame fire, and the assertion below checks that it fired exactly
		// once.
		Engine.Run(2f);
		Assert.Equal(1, lost);
		Assert.Equal(0, game.Player.Lives);
		Assert.False(game.RunDataExists);
		Assert.False(File.Exists(Path.Combine(folder, "run.json")));
		// Losing removes run.json but keeps progress.json.
		Assert.True(File.Exists(Path.Combine(folder, "progress.json")));
	}

	[Fact]
	public void TheTutorialAnnouncesItsStepsAndWaitsOnItsButton()
	{
		var game = Engine.Begin(dungeon: "Tutorial");
		var steps = new List<(string, bool)>();
		// The handler is attached from StartingGame, which fires before StartGame returns, so the
		// first Welcome step is already recorded.
		game.StartingGame += () => game.Tutorial.TutorialProgressed += (text, showButton) => steps.Add((text, showButton));
		game.StartGame(false);
		Engine.Run(5f);
		Assert.Equal(new[] { ("Tutorial/Welcome", true) }, steps);
		// The lock holds the run before its first turn until it is cleared by hand.
		Assert.True(game.IsTutorialLocked);
		// The run waits: no turn starts while the step waits for its button.
		Assert.False(game.Player.IsAcceptingInput);
		Assert.Equal(0, game.Player.TotalTurns);

		// Clearing the lock lets WaitForTurn reach the first turn; WaitForTurn also clears the
		// lock on each check.
		game.IsTutorialLocked = false;
		Engine.WaitForTurn(game);
		Assert.Equal(("Tutorial/PlayCard", false), steps.Last());
		// One card less on the first turn, and the attacked squares are forbidden.
		Assert.Equal(2, game.Player.Hand.Count);
		// During the PlayCard step a tile is tutorial-locked exactly when it takes damage.
		Assert.All(game.Board.Tiles, tile => Assert.Equal(tile.Damage > 0, tile.IsTutorialLocked));
		Assert.Equal(10, game.Player.Gold);

		// Kings, which always have a free square and give no cantrip, spend both moves.
		foreach (var card in game.Player.Hand) card.piece = Engine.Asset<Piece>("Piece/ChessKing");
		// Both plays spend the two moves, and the next step then locks the run again.
		PlayToEmptySquare(game);
		PlayToEmptySquare(game);
		Assert.True(Engine.RunUntil(() => game.IsTutorialLocked));
		Assert.Equal(("Tutorial/EnemyTurn", true), steps.Last());
		// Once the EnemyTurn step is shown, no tile stays tutorial-locked.
		Assert.DoesNotContain(game.Board.Tiles, tile => tile.IsTutorialLocked);
	}

	[Fact]
	public void EveryHeroStartsARunInEveryDungeonAndEveryRuleClassIsSomeEnemys()
	{
		// Every hero found by a throwaway load is started in both dungeons and must reach a turn
		// that accepts input.
		foreach (var hero in Engine.Load().PlayerTypes.Select(type => type.name).ToList())
		{
			foreach (var dungeon in new[] { "Tutorial", "Crypt" })
			{
				var game = Engine.Start(hero, dungeon);
				Assert.True(game.Player.IsAcceptingInput, $"{hero} in {dungeon}");
				// The hero's view plays this sound when the hero is hurt.
				Assert.Equal(Guid.Empty, new Guid(game.Player.Type.SfxDamage));
			}
		}

		var data = Engine.Load();
		Assert.Equal("Dungeon/Tutorial", data.Dungeons[0].Id);
		Assert.Equal("PlayerType/Pawnbarian", data.PlayerTypes[0].Id);
		Assert.NotNull(data.ward);
		var enemyTypes = Resources.LoadAll<EnemyType>("EnemyType");
		// Gathers the runtime type of every non-null pattern, rule and trait asset referenced by
		// any enemy type.
		var used = enemyTypes.SelectMany(type => new object[] { type.AttackPattern, type.MovementPattern }
			.Concat(type.MovementRules).Concat(type.OnMovingTraits).Concat(type.OnAttackedTraits).Concat(type.OnKilledTraits)
			.Concat(type.OnCantripTraits).Concat(type.ImmunityTraits).Concat(type.OtherTraits))
			.Where(asset => asset != null).Select(asset => asset.GetType()).ToHashSet();
		// Every concrete Trait, TargetPattern or UnitMovementRule class in the game assembly must
		// be used by at least one enemy type.
		var ruleClasses = typeof(Trait).Assembly.GetTypes().Where(type => !type.IsAbstract
			&& (typeof(Trait).IsAssignableFrom(type) || typeof(TargetPattern).IsAssignableFrom(type) || typeof(UnitMovementRule).IsAssignableFrom(type)));
		Assert.All(ruleClasses, type => Assert.Contains(type, used));
	}

	[Fact]
	public void RestartingIntoTheDungeonStartsTheRestartersRunAtOnce()
	{
		// Begin only sets the choices without starting, so the restart carries hero Ranger, the
		// Crypt and chain 2 into the new scene.
		var game = Engine.Begin("Ranger", chain: 2);
		var oldTurnsEnded = 0;
		// This handler belongs to the scene that is about to be destroyed; the count checked later
		// shows it no longer runs.
		game.inputActions.Main.EndTurn.performed += _ => oldTurnsEnded++;
		Game reloaded = null;
		void Reload() => reloaded = new GameObject("Game").AddComponent<Game>();
		// Host.SceneLoading builds a fresh Game the way a scene load would, and the new instance
		// is kept for the assertions.
		Host.SceneLoading += Reload;
		try
		{
			game.Restart(RestartTarget.Dungeon);
			// Unity's == reports a destroyed object as null, so this checks that the restart
			// destroyed the old Game.
			Assert.True(game == null);
			// The restarted scene starts its run on its own, without StartGame being called here.
			Assert.True(Engine.RunUntil(() => reloaded.Player != null, 1f));
			Engine.WaitForTurn(reloaded);
			Assert.Equal("PlayerType/Ranger", reloaded.Player.Type.Id);
			Assert.Equal("Dungeon/Crypt", reloaded.DungeonId);
			Assert.Equal(2, reloaded.ChainLevel);
			Assert.Equal(RestartTarget.Dungeon, GameRestarter.instance.restartTarget);
			// The destroyed scene's handlers no longer run on a key press.
			InputSystem.Press("<Keyboard>/space");
			// Space, the default end-turn key, does not reach the destroyed scene's handler.
			Assert.Equal(0, oldTurnsEnded);
		}
		finally
		{
			// Unsubscribing keeps later tests' scene loads from creating an extra Game.
			Host.SceneLoading -= Reload;
		}
	}
}
