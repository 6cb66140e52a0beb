/*
 * Tests saving and loading through SaveManager and the Engine harness: a run is saved, loaded,
 * backed up and deleted; unreadable run and progress files are refused; a run continued after a
 * restart matches what was saved; stored progress drives the dungeon, chain and character queries;
 * and a loss reaches the Steam stats. Engine.Start and Engine.Load give a Game bound to a save
 * folder, and loading the same folder again stands in for a restart. Save records are compared
 * through JsonUtility output, so one assertion checks every serialized field.
 */
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using Pawnbarian;
using Pawnbarian.Core;
using Steamworks;
using UnityEngine;
using Xunit;

public class SavesTests
{
	static string RunFile(string folder) => Path.Combine(folder, "run.json");

	[Fact]
	public void SaveManagerRoundTripsARunAndKeepsThePreviousFileAsBackup()
	{
		var game = Engine.Start();
		var saves = new SaveManager(game);
		// The run file already exists after Engine.Start, so it is read before SaveRun to show
		// later that the replaced file, not the new one, ends up in the .bak copy.
		var firstSave = File.ReadAllText(RunFile(Application.persistentDataPath));
		Assert.False(File.Exists(RunFile(Application.persistentDataPath) + ".tmp"));

		saves.SaveRun(Game.GameState.Shopping);

		Assert.True(saves.TryLoadRun(out var loaded));
		// Comparing the JSON of both records checks every serialized field at once.
		Assert.Equal(JsonUtility.ToJson(game.ToRunSaveData(Game.GameState.Shopping)), JsonUtility.ToJson(loaded));
		Assert.Equal(Game.GameState.Shopping, loaded.state);
		Assert.Equal(firstSave, File.ReadAllText(RunFile(Application.persistentDataPath) + ".bak"));
	}

	/// <summary>
	/// With null no files are written, so both are missing; an empty file and a truncated JSON
	/// object are both refused, but only the truncated one is expected to log the parse error.
	/// </summary>
	[Theory]
	[InlineData(null, false)]
	[InlineData("", false)]
	[InlineData("{\"floorIndex\": [", true)]
	public void UnreadableSavesAreRefusedAndOnlyACorruptOneIsLogged(string content, bool logged)
	{
		var folder = Engine.NewFolder();
		if (content != null)
		{
			File.WriteAllText(RunFile(folder), content);
			File.WriteAllText(Path.Combine(folder, "progress.json"), content);
		}
		// The log is shared, so it is cleared to count only errors from this load.
		Scene.Log.Clear();

		var game = Engine.Load(folder);

		Assert.False(game.RunDataExists);
		// A refused progress file leaves the game as on a first launch with no character progress.
		Assert.True(game.isFirstLaunch);
		Assert.Empty(game.ProgressData.characters);
		Assert.False(new SaveManager(game).TryLoadRun(out var data));
		Assert.Null(data);
		var errors = Scene.Log.Where(line => line.StartsWith("Error: [SaveManager.TryLoadData] Can't parse json file; likely corrupted.")).ToList();
		Assert.Equal(logged ? 3 : 0, errors.Count);
	}

	[Fact]
	public void BackupRunCopiesTheRunAndDeleteRunRemovesIt()
	{
		var game = Engine.Start();
		var folder = Application.persistentDataPath;
		var saves = new SaveManager(game);
		var run = File.ReadAllText(RunFile(folder));

		// A second backup in the same minute replaces the first.
		saves.BackupRun();
		saves.BackupRun();
		saves.DeleteRun();
		// Deleting a run that is already gone must not throw.
		saves.DeleteRun();
		// With no run file left, this backup must add nothing and must not remove the earlier
		// backup.
		saves.BackupRun();

		// The backups carry an extra name part, so the pattern finds them all; exactly one must
		// remain after three calls.
		var backup = Assert.Single(Directory.GetFiles(folder, "run.json.*.bak"));
		Assert.Equal(run, File.ReadAllText(backup));
		Assert.False(File.Exists(RunFile(folder)));
		Assert.False(saves.TryLoadRun(out _));
	}

	[Fact]
	public void ContinueRestoresTheSavedRunAfterARestart()
	{
		var folder = Engine.NewFolder();
		var game = Engine.Start(saveFolder: folder);
		game.Player.Decklist[4].GainUpgrade(Upgrade.Shield);
		// As the loot bar does: each gathered coin is credited when its flight ends, after the save.
		var loot = game.LootManager;
		// Reflection clears the private field behind the GatheredPiece event, dropping its
		// existing handlers so only the delayed handler below credits coins.
		typeof(LootManager).GetField(nameof(LootManager.GatheredPiece), BindingFlags.Instance | BindingFlags.NonPublic).SetValue(loot, null);
		// Waits half a second and then credits the piece, like a coin landing after its flight.
		IEnumerator Land(LootPiece piece)
		{
			yield return new WaitForSeconds(0.5f);
			loot.Gain(piece);
		}
		loot.GatheredPiece += piece => game.StartCoroutine(Land(piece));
		CoreRun.WinFloor(game);
		// No coin has been credited yet, and the record is captured at this moment to compare with
		// the continued run.
		Assert.Equal(0, loot.VirtualGold);
		var saved = game.ToRunSaveData(Game.GameState.Shopping);

		// Continued in the shop after floor 1.
		game = Engine.Load(folder);
		// Before ContinueGame the loaded game still reports the tutorial; the saved Crypt dungeon
		// applies only once the run is continued.
		Assert.Equal("Dungeon/Tutorial", game.DungeonId);
		game.ContinueGame();
		// RunUntil returns whether the condition was met, so the wait itself is asserted.
		Assert.True(Engine.RunUntil(() => game.Player.IsAcceptingInput));
		Assert.Equal((Game.GameState.Shopping, 1, "Dungeon/Crypt", 0), (game.State, game.FloorIndex, game.DungeonId, game.EnemyManager.EnemiesCount));
		Assert.Equal(JsonUtility.ToJson(saved), JsonUtility.ToJson(game.ToRunSaveData(game.State)));

		// Continued on floor 2, which replays as it first did.
		game.Player.GetDamaged(Vector2Int.zero);
		CoreRun.TakeStairs(game);
		// The hand is captured before the restart to show that floor 2 deals the same cards again.
		var hand = game.Player.Hand.Select(card => card.piece.name).ToList();
		saved = game.ToRunSaveData(Game.GameState.Fighting);
		game = Engine.Load(folder);
		game.ContinueGame();
		Engine.WaitForTurn(game);
		Assert.Equal((Game.GameState.Fighting, 1), (game.State, game.FloorIndex));
		Assert.Equal(hand, game.Player.Hand.Select(card => card.piece.name));
		var restored = game.ToRunSaveData(game.State);
		Assert.Equal((2, 3, 1, saved.gold, saved.totalKills), (restored.lives, restored.maxLives, restored.totalDamageTaken, restored.gold, restored.totalKills));
		// Gold, kills and turns must be nonzero so the equality cannot pass on empty counters.
		Assert.True(saved.gold > 0 && saved.totalKills > 0 && saved.totalTurns > 0);
		Assert.Equal(JsonUtility.ToJson(saved), JsonUtility.ToJson(restored));
		Assert.Equal(new[] { Upgrade.Shield }, game.Player.Decklist[4].Upgrades);
	}

	[Fact]
	public void ConquestsUpdateTheProgressQueriesAfterARestart()
	{
		var folder = Engine.NewFolder();
		var game = Engine.Load(folder);
		var heroes = game.PlayerTypes;
		var tutorial = game.Dungeons[0];
		var crypt = game.Dungeons[1];
		Assert.True(game.isFirstLaunch);
		Assert.Equal(new[] { tutorial }, game.GetAvailableDungeons());
		// Hero 0 has conquered nothing yet, reported as -1, and only chain 0 is available.
		Assert.Equal((-1, 0), (game.MaxChainConquered(heroes[0]), game.MaxChainAvailable()));
		Assert.True(game.IsCharacterUnlocked(heroes[0].Id));
		Assert.False(game.IsCharacterUnlocked(heroes[1].Id));

		// The tutorial's chain does not count towards the chains.
		game.ProgressData.characters.Add(new Game.CharacterProgress
		{
			id = heroes[0].Id,
			dungeons = { new Game.DungeonProgress { id = tutorial.Id, maxChain = 7 }, new Game.DungeonProgress { id = crypt.Id, maxChain = 2 } },
		});
		game.ProgressData.characters.Add(new Game.CharacterProgress { id = heroes[1].Id, dungeons = { new Game.DungeonProgress { id = crypt.Id, maxChain = 10 } } });
		new SaveManager(game).SaveProgress();
		// The reload reads progress back from disk, so heroes and dungeons are fetched again from
		// the new game.
		game = Engine.Load(folder);
		heroes = game.PlayerTypes;
		crypt = game.Dungeons[1];

		Assert.False(game.isFirstLaunch);
		Assert.Equal(new[] { "Dungeon/Tutorial", "Dungeon/Crypt" }, game.GetAvailableDungeons().Select(dungeon => dungeon.Id));
		Assert.True(game.IsDungeonConquered(heroes[0], 2, crypt));
		Assert.False(game.IsDungeonConquered(heroes[0], 3, crypt));
		Assert.False(game.IsDungeonConquered(heroes[2], 0, crypt));
		// Hero 0's best Crypt chain is 2, so 3 is the highest chain available.
		Assert.Equal((2, 3), (game.MaxChainConquered(heroes[0]), game.MaxChainAvailable()));
		Assert.True(game.IsChainAvailable(3));
		Assert.False(game.IsChainAvailable(4));
		Assert.True(game.IsCharacterUnlocked(heroes[2].Id));
		Assert.False(game.IsCharacterUnlocked(heroes[3].Id));
		game.PlayerTypeId = heroes[1].Id;
		// With hero 1 selected, its Crypt chain of 10 makes the available chain equal
		// MaxChainLevel.
		Assert.Equal(game.MaxChainLevel, game.MaxChainAvailable());
	}

	[Fact]
	public void ALostGameReachesTheSteamStatsAndNoSupporterColourWithoutTheDlc()
	{
		Scene.Log.Clear();
		var game = Engine.Start();
		game.TriggerLoss();

		Assert.Equal(1, SteamUserStats.Stats["global_deaths"]);
		Assert.False(game.IsSupporter);
		// No error may be logged on the way, for instance while checking the supporter status.
		Assert.DoesNotContain(Scene.Log, line => line.StartsWith("Error"));
	}
}
