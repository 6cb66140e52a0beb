// The engine's part for a host with no scene: it sets the data folders, creates the scene's root
// objects a run needs, runs the frames, and turns typed commands into what a player does on screen.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Lean.Localization;
using Pawnbarian;
using Pawnbarian.Core;
using UnityEngine;

public static class Program
{
	/// <summary>
	/// Shown once at start, as the answer to help, and after any unknown command.
	/// </summary>
	const string Help = "commands: new | continue | hero [name] | dungeon [name] | chain [n] | play <card> <square, e.g. c3> | end | action | ok | help | quit";

	/// <summary>
	/// Replaced by each LoadScene call, so commands always reach the Game of the current scene.
	/// </summary>
	static Game game;
	/// <summary>
	/// Log lines and event messages gathered while frames run; Print writes them out and empties
	/// the list.
	/// </summary>
	static readonly List<string> lines = new List<string>();
	/// <summary>
	/// Set when the run is won and cleared at each scene load. A won run leaves State at Shopping
	/// and Player set, so nothing else on the Game marks it as over.
	/// </summary>
	static bool runOver;

	/// <summary>
	/// After a loss Player is still set but State is Losing, so this is false and the menu commands
	/// open up again.
	/// </summary>
	static bool InRun => game.Player != null && !runOver && game.State != Game.GameState.Losing;

	public static void Main(string[] args)
	{
		Application.dataPath = AppContext.BaseDirectory;
		Application.streamingAssetsPath = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
		Application.persistentDataPath = args.Length > 0 ? args[0] : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "board-game-example");
		// The save folder must exist before the first Game is created and reads its saves.
		Directory.CreateDirectory(Application.persistentDataPath);
		Host.Logged += line => lines.Add(line);
		// Subscribed before the first build, so every later scene load rebuilds the root objects
		// the same way.
		Host.SceneLoading += LoadScene;
		LoadScene();

		Console.WriteLine(Help);
		Print();
		while (!Host.QuitRequested)
		{
			Console.Write("> ");
			var input = Console.ReadLine();
			// Null means input has ended, which ends the program like quit.
			if (input == null) break;
			var words = input.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			// A blank line prompts again without running any frames.
			if (words.Length == 0) continue;
			var error = Run(words);
			// A refused command runs no frames and does not redraw the board.
			if (error != null)
			{
				Console.WriteLine(error);
				continue;
			}
			Settle();
			Print();
		}
	}

	// The scene's root objects, built at the start and at each scene load.
	static void LoadScene()
	{
		// StartingGame fires after StartGame has created the run's managers and Tutorial, which
		// Bind hooks.
		game = new GameObject("Game").AddComponent<Game>();
		game.StartingGame += Bind;
		runOver = false;
		var localization = new GameObject("Localization");
		// Kept inactive while its components are added and given the game, so their Awake and
		// OnEnable see the field already set.
		localization.SetActive(false);
		localization.AddComponent<LeanLocalization>();
		SetSceneField(localization.AddComponent<LeanLanguageLoader>(), "game", game);
		SetSceneField(localization.AddComponent<GameSound>(), "game", game);
		localization.SetActive(true);
		// Runs the first frames, where Game.Start may begin a run at once if a restart asked for a
		// dungeon.
		Settle();
	}

	// What the scene's serialized references would hold.
	static void SetSceneField(object component, string field, object value)
	{
		component.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(component, value);
	}

	/// <summary>
	/// Returns null when the command was carried out, or the text to show instead.
	/// </summary>
	static string Run(string[] words)
	{
		var player = game.Player;
		var inRun = InRun;
		switch (words[0])
		{
			case "help":
				return Help;
			case "quit":
				Application.Quit();
				return null;
			case "new":
			case "continue":
				if (inRun) return "a run is going on";
				if (words[0] == "continue" && !game.RunDataExists) return "no saved run";
				if (game.Dungeon == null || !game.GetAvailableDungeons().Contains(game.Dungeon)) return "choose an available dungeon";
				// After a run the game restarts: straight into a new run, or to the menu to continue.
				if (player != null) game.Restart(words[0] == "new" ? RestartTarget.Dungeon : RestartTarget.MainMenu);
				// continue always goes through ContinueGame, which reads the saved RunData. new
				// calls StartGame here only when no run has been played; otherwise the Dungeon
				// restart makes the reloaded Game's Start begin it.
				if (words[0] == "continue") game.ContinueGame();
				else if (player == null) game.StartGame(false);
				return null;
			case "hero":
				if (inRun) return "not during a run";
				// Lists every hero, marking locked ones and the selected one with *.
				if (words.Length < 2) return string.Join("\n", game.PlayerTypes.Select(type => $"{type.name}{(game.IsCharacterUnlocked(type.Id) ? "" : " (locked)")}{(type.Id == game.PlayerTypeId ? " *" : "")}"));
				var hero = game.PlayerTypes.Find(type => type.name.Equals(words[1], StringComparison.OrdinalIgnoreCase));
				if (hero == null || !game.IsCharacterUnlocked(hero.Id)) return "no such unlocked hero";
				game.PlayerTypeId = hero.Id;
				game.Settings.SelectedCharacter = game.PlayerTypeId;
				// Available chains depend on the selected hero's conquests. For example, a hero
				// with none has a maximum of 0, so a selected chain 3 drops to 0.
				if (!game.IsChainAvailable(game.ChainLevel)) game.ChainLevel = game.MaxChainAvailable();
				return null;
			case "dungeon":
				if (inRun) return "not during a run";
				var dungeons = game.GetAvailableDungeons().ToList();
				// The conquered mark is for the selected hero at the selected chain.
				if (words.Length < 2) return string.Join("\n", dungeons.Select(d => $"{d.name} ({d.FloorCount} floors){(game.IsDungeonConquered(game.PlayerType, game.ChainLevel, d) ? " conquered" : "")}{(d.Id == game.DungeonId ? " *" : "")}"));
				var dungeon = dungeons.Find(d => d.name.Equals(words[1], StringComparison.OrdinalIgnoreCase));
				if (dungeon == null) return "no such available dungeon";
				game.DungeonId = dungeon.Id;
				game.Settings.SelectedDungeon = game.DungeonId;
				return null;
			case "chain":
				if (inRun) return "not during a run";
				if (words.Length < 2) return $"chain {game.ChainLevel}, available up to {game.MaxChainAvailable()}";
				// Accepts 0 up to MaxChainAvailable, which never exceeds MaxChainLevel.
				if (!int.TryParse(words[1], out var chain) || chain < 0 || !game.IsChainAvailable(chain)) return "that chain is locked";
				game.ChainLevel = chain;
				game.Settings.SelectedChain = game.ChainLevel;
				return null;
		}

		// Every command below needs a run in progress.
		if (!inRun) return "start a run first: new or continue";
		if (game.IsTutorialLocked && words[0] != "ok") return "the tutorial waits: type ok";
		switch (words[0])
		{
			case "ok":
				if (!game.IsTutorialLocked) return "nothing to acknowledge";
				// WaitForTutorial checks this flag every frame, so clearing it lets the run
				// coroutine go on.
				game.IsTutorialLocked = false;
				game.inputActions.Enable();
				return null;
			case "end":
				if (!player.IsAcceptingInput || game.State != Game.GameState.Fighting) return "not your turn";
				player.SkipTurn();
				// SkipTurn is called first; moves still left afterwards are taken to mean the turn
				// was not skipped.
				return player.Moves > 0 ? "this turn cannot be skipped" : null;
			case "action":
				// Only heroes with the ShogunCharges rule have this action.
				if (!player.IsAcceptingInput || !player.Type.HasRule(PlayerRule.ShogunCharges)) return "no hero action now";
				player.ConsumeCharges();
				return null;
			case "play":
				if (!player.IsAcceptingInput || game.IsProcessingMidTurnTriggers) return "not your turn";
				// Cards are numbered from 1. For example, "play 2 c3" takes Hand[1].
				if (words.Length < 3 || !int.TryParse(words[1], out var index) || index < 1 || index > player.Hand.Count) return "play <card 1-" + player.Hand.Count + "> <square>";
				var card = player.Hand[index - 1];
				var square = ParseSquare(words[2]);
				// The square must be one the card's piece can reach from the hero's tile.
				if (square == null || !card.piece.PossibleMoves(game.Board, player.Tile.Position).Contains(square.Value)) return "that card cannot reach that square";
				var tile = game.Board[square.Value];
				if (tile.IsTutorialLocked) return "the tutorial forbids that square now";
				player.PlayCard(card, tile);
				return null;
		}
		return "unknown command; " + Help;
	}

	static Vector2Int? ParseSquare(string text)
	{
		if (text.Length != 2) return null;
		// "c3" becomes (2, 2). Anything not exactly two characters, such as "c10", is rejected,
		// and so is a square off the board.
		var position = new Vector2Int(char.ToLower(text[0]) - 'a', text[1] - '1');
		return game.Board.IsInbounds(position) ? position : null;
	}

	static void Bind()
	{
		// WonGame has two handlers here: this one marks the run over, and a later one adds the
		// message.
		game.WonGame += () => runOver = true;
		game.LostGame += () => lines.Add("The hero falls. The run is lost.");
		game.WonFloor += () => lines.Add("Floor won.");
		game.SpawnedVictoryFloor += () => lines.Add("Dungeon conquered: the portal ends the run, the stairs lead into the gauntlet.");
		game.WonGame += () => lines.Add("The run is won.");
		game.UnlockedChain += (hero, oldChain, newChain) => lines.Add($"Chain {newChain} unlocked.");
		game.UnlockedCharacter += () => lines.Add("A new hero is unlocked.");
		// Tutorial exists only in tutorial dungeons; the [ok] tag shows when the step waits for an
		// acknowledgement.
		if (game.Tutorial != null) game.Tutorial.TutorialProgressed += (text, showButton) => lines.Add($"Tutorial: {text}{(showButton ? " [ok]" : "")}");
	}

	// Runs frames until the game waits for the player: a turn or a shop open for input, a tutorial
	// step to acknowledge, or the run over.
	static void Settle()
	{
		var quiet = 0;
		// Stops after 90 frames in a row in which the game waits, or after at most 36000 frames.
		// Any frame in which the game is busy resets the count to 0.
		for (var frame = 0; frame < 60 * 600 && quiet < 90 && !Host.QuitRequested; frame++)
		{
			Host.Step();
			var player = game.Player;
			var waiting = player == null || runOver || game.State == Game.GameState.Losing || game.IsTutorialLocked
				|| (player.IsAcceptingInput && !game.IsProcessingMidTurnTriggers);
			quiet = waiting ? quiet + 1 : 0;
		}
	}

	static void PrintMenu()
	{
		// A saved run is shown through RunSaveData.ToString.
		Console.WriteLine($"hero {game.PlayerType?.name}, dungeon {game.Dungeon?.name}, chain {game.ChainLevel}{(game.RunDataExists ? $"; saved run: {game.RunData}" : "")}");
	}

	static void Print()
	{
		foreach (var line in lines) Console.WriteLine(line);
		lines.Clear();
		var player = game.Player;
		// Once a run is over, its board gives way to the menu's choices.
		if (!InRun || Host.QuitRequested)
		{
			PrintMenu();
			return;
		}
		var board = game.Board;
		// Rows go from the top down and are labelled y + 1, so row 1 is printed last, at the
		// bottom.
		for (var y = board.Height - 1; y >= 0; y--)
		{
			var row = $"{y + 1} ";
			for (var x = 0; x < board.Width; x++) row += "|" + Cell(board[x, y]);
			Console.WriteLine(row + "|");
		}
		// Each column label is eight characters wide, matching the bar and the seven-character
		// cell above it.
		Console.WriteLine("   " + string.Concat(Enumerable.Range(0, board.Width).Select(x => $"   {(char)('a' + x)}    ")));
		// The items on sale, top row first: what each costs, and the card an upgrade goes to.
		foreach (var item in board.Tiles.Select(tile => tile.Unit).OfType<ShopItem>().OrderByDescending(item => item.Tile.Position.y).ThenBy(item => item.Tile.Position.x))
		{
			var price = $"{item.Cost} {(item.Unit == CostUnit.Gold ? "gold" : "lives")}";
			Console.WriteLine($"{Square(item.Tile.Position)}: " + (item is UpgradeItem upgrade ? $"{upgrade.Upgrade} {price} -> {upgrade.Card.piece.name}" : $"Life {price}"));
		}
		// While shopping the floor index is already the next floor's.
		var floor = game.FloorIndex < game.Dungeon.FloorCount ? $"floor {game.FloorIndex + 1}/{game.Dungeon.FloorCount}" : $"gauntlet floor {game.FloorIndex - game.Dungeon.FloorCount + 1}";
		// A shop and the victory floor both have State Shopping; IsShop and IsVictoryFloor tell
		// them apart by the floor index.
		var place = game.IsShop ? $"shop before {floor}" : game.IsVictoryFloor ? "victory floor" : floor;
		Console.WriteLine($"{game.Dungeon.name}, {place}, {game.State}");
		Console.WriteLine($"lives {player.Lives}/{player.MaxLives}  shields {player.Shields}  moves {player.Moves}  gold {player.Gold}  charges {player.Charges}");
		for (var i = 0; i < player.Hand.Count; i++)
		{
			var card = player.Hand[i];
			var upgrades = card.UpgradeCount > 0 ? $" [{string.Join(", ", card.Upgrades)}]" : "";
			// Lists the squares each card can reach, in the notation that play accepts.
			var squares = card.piece.PossibleMoves(board, player.Tile.Position).Select(Square);
			Console.WriteLine($"  {i + 1}: {card.piece.name}{upgrades} -> {string.Join(" ", squares)}");
		}
	}

	/// <summary>
	/// Does the reverse of ParseSquare: (2, 2) gives "c3".
	/// </summary>
	static string Square(Vector2Int position) => $"{(char)('a' + position.x)}{position.y + 1}";

	// A square: its unit, blight (~), attack marks (!), and the stairs (^) or portal (O) when open.
	static string Cell(Tile tile)
	{
		// UpgradeItem must come before ShopItem, its base class, or the ShopItem arm would take
		// it.
		var unit = tile.Unit switch
		{
			Player => "HERO",
			Enemy enemy => enemy.Type.name,
			UpgradeItem item => $"{item.Upgrade}${item.Cost}",
			ShopItem item => $"Life${item.Cost}",
			_ => "",
		};
		// Shows the blight count and the sum of the attack sources.
		var marks = (tile.Blights > 0 ? $"~{tile.Blights}" : "") + (tile.AttackSources.Count > 0 ? $"!{tile.AttackSources.Values.Sum()}" : "");
		if (game.State == Game.GameState.Shopping && tile == game.Board.FloorExitTile) marks += "^";
		if (game.IsVictoryFloor && tile == game.Board.RunExitTile) marks += "O";
		// Marks are kept whole and the unit name is cut to fit seven characters. For example,
		// "~2!3" leaves three characters for the name; Math.Max keeps the length at 0 when the
		// marks alone take more than seven.
		var text = (unit.Length > 7 - marks.Length ? unit.Substring(0, Math.Max(0, 7 - marks.Length)) : unit) + marks;
		return text.PadRight(7);
	}
}
