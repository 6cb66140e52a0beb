using System;
using System.IO;
using System.Linq;
using Pawnbarian;
using Pawnbarian.Core;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The engine's part, as the example does it: a fresh scene with Game, frames run on demand.
/// </summary>
static class Engine
{
	public static string NewFolder()
	{
		var folder = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(folder);
		return folder;
	}

	/// <summary>
	/// Reloads the scene: every object goes, and a new Game starts on the given save folder.
	/// </summary>
	public static Game Load(string saveFolder = null)
	{
		Host.Reset();
		Application.dataPath = AppContext.BaseDirectory;
		Application.persistentDataPath = saveFolder ?? NewFolder();
		return new GameObject("Game").AddComponent<Game>();
	}

	public static bool RunUntil(Func<bool> done, float seconds = 120f)
	{
		for (var frame = 0; frame < seconds * 60 && !done(); frame++)
		{
			Host.Step();
		}
		return done();
	}

	public static void Run(float seconds) => RunUntil(() => false, seconds);

	/// <summary>
	/// A new scene with the hero, dungeon and chain chosen as the select screens choose them.
	/// </summary>
	public static Game Begin(string hero = "Pawnbarian", string dungeon = "Crypt", int chain = 0, string saveFolder = null)
	{
		var game = Load(saveFolder);
		game.PlayerTypeId = "PlayerType/" + hero;
		game.DungeonId = "Dungeon/" + dungeon;
		game.ChainLevel = chain;
		return game;
	}

	/// <summary>
	/// Starts a new run and waits for the player's first turn.
	/// </summary>
	public static Game Start(string hero = "Pawnbarian", string dungeon = "Crypt", int chain = 0, string saveFolder = null)
	{
		var game = Begin(hero, dungeon, chain, saveFolder);
		game.StartGame(false);
		WaitForTurn(game);
		return game;
	}

	/// <summary>
	/// Waits until the player can play (input open, moves gained and the hand drawn) or the run
	/// is lost, pressing the tutorial's button whenever a step waits for it.
	/// </summary>
	public static void WaitForTurn(Game game)
	{
		Assert.True(RunUntil(() =>
		{
			game.IsTutorialLocked = false;
			return game.State == Game.GameState.Fighting && game.Player.IsAcceptingInput && !game.IsProcessingMidTurnTriggers && game.Player.Hand.Count > 0
				|| game.State == Game.GameState.Losing;
		}));
		Run(1f);
	}

	public static T Asset<T>(string path) where T : UnityEngine.Object => Resources.Load<T>(path);

	/// <summary>
	/// Clears the floor's enemies the way a win clears obstacles, then puts one of the given type
	/// on the square.
	/// </summary>
	public static Enemy OnlyEnemy(Game game, string type, int x, int y)
	{
		// Deaths can spawn more enemies, which the next pass clears.
		for (var pass = 0; pass < 5; pass++)
		{
			foreach (var enemy in game.Board.Tiles.Select(tile => tile.Unit).OfType<Enemy>().ToList())
			{
				enemy.GetDamaged(Vector2Int.zero);
			}
			game.EnemyManager.ProcessDeaths();
		}
		return game.EnemyManager.SpawnEnemy(Asset<EnemyType>("EnemyType/" + type), game.Board[x, y]);
	}

	/// <summary>
	/// Gives the first card in hand another piece, as a promotion would.
	/// </summary>
	public static Card HandCard(Game game, string piece)
	{
		var card = game.Player.Hand[0];
		card.piece = Asset<Piece>("Piece/" + piece);
		return card;
	}
}
