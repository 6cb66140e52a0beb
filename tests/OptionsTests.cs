/*
 * Tests for settings and menu components: defaults, settings kept across restarts, frame-rate
 * modes, key rebinding, language loading, sound bus volumes, switching input method, and the
 * purchase screen. Components are built on inactive GameObjects through Scene.Add, which fills
 * their serialized fields by reflection before activation runs their startup code. Restarts are
 * simulated with Engine.Load on the same save folder, and frames are advanced with Host.Step or
 * Engine.Run. Scene also writes a StreamingAssets Languages folder of CSV files, and it collects
 * Host's log so warnings and errors can be asserted. Dispose puts back the global Application and
 * Cursor state that several tests change.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using FMODUnity;
using Lean.Localization;
using Pawnbarian;
using Pawnbarian.Menus;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

public class OptionsTests : IDisposable
{
	/// <summary>
	/// Captured per test instance, because xUnit creates a new instance for each test and calls
	/// Dispose after it, so the original path is restored afterward.
	/// </summary>
	readonly string streamingAssetsPath = Application.streamingAssetsPath;

	public void Dispose()
	{
		// Undoes the changes made by Scene.Languages, by the language theories and by the
		// input-method test, which hides the cursor.
		Application.streamingAssetsPath = streamingAssetsPath;
		Application.systemLanguage = SystemLanguage.English;
		Cursor.visible = true;
	}

	[Fact]
	public void DefaultSettingsChooseTheFirstStart()
	{
		var game = Engine.Load();
		var settings = game.Settings;

		// A first start selects the Pawnbarian, the tutorial and chain 0, with English that is not
		// yet marked as chosen.
		Assert.Equal(("PlayerType/Pawnbarian", "Dungeon/Tutorial", 0), (game.PlayerTypeId, game.DungeonId, game.ChainLevel));
		Assert.Equal(("English", false), (settings.Language, settings.IsLanguageSet));
		Assert.Equal((Settings.FPSLimitMode.VSync1, false, true), (settings.FPSMode, settings.ShowSquareNotation, settings.ShowGamepadHints));
	}

	[Fact]
	public void SettingsSurviveARestart()
	{
		var folder = Engine.NewFolder();
		var settings = Engine.Load(folder).Settings;
		var hints = new List<bool>();
		// Records each change notification; only the change to false should fire.
		settings.ShowGamepadHintsChanged += hints.Add;
		settings.SelectedCharacter = "PlayerType/Ranger";
		settings.SelectedDungeon = "Dungeon/Crypt";
		settings.SelectedChain = 2;
		settings.MusicVolume = -1.5f;
		settings.FPSMode = Settings.FPSLimitMode.Soft2;
		settings.Language = "Français";
		settings.ShowSquareNotation = true;
		settings.ShowGamepadHints = false;

		var game = Engine.Load(folder);
		settings = game.Settings;

		// The second Load reads everything back from the same folder. The FPS mode is also stored
		// in PlayerPrefs under its enum name.
		Assert.Equal(new[] { false }, hints);
		Assert.Equal(("PlayerType/Ranger", "Dungeon/Crypt", 2), (game.PlayerTypeId, game.DungeonId, game.ChainLevel));
		Assert.Equal((-1.5f, Settings.FPSLimitMode.Soft2, "Soft2"), (settings.MusicVolume, settings.FPSMode, PlayerPrefs.GetString("FPSMode")));
		Assert.Equal(("Français", true), (settings.Language, settings.IsLanguageSet));
		Assert.Equal((true, false), (settings.ShowSquareNotation, settings.ShowGamepadHints));
	}

	[Fact]
	public void TheSquareNotationToggledBeforeARunReachesTheBoardThatTheRunPlaysOn()
	{
		var game = Engine.Load();
		var board = game.Board;
		var toggles = 0;
		board.SquareNotationToggled += () => toggles++;
		var go = new GameObject("Settings");
		// The object stays inactive, so no startup code runs; NextSquareNotation is called
		// directly.
		go.SetActive(false);
		var label = go.AddComponent<TextMeshProUGUI>();
		Scene.Add<SettingsScreen>(go, ("game", game), ("squareNotationLabel", label)).NextSquareNotation();

		// One step turns the notation on, fires the board's event once and shows the untranslated
		// "Settings/Yes" key.
		Assert.Equal((true, 1, "Settings/Yes"), (game.Settings.ShowSquareNotation, toggles, label.text));
		game.StartGame(false);
		// Starting the run keeps the same Board, so the toggle made before the run still applies.
		Assert.Same(board, game.Board);
	}

	[Theory]
	[InlineData("VSync1", 1, 1)]
	[InlineData("VSync2", 2, 2)]
	[InlineData("VSync3", 3, 3)]
	[InlineData("Soft1", 0, 1)]
	[InlineData("Soft2", 0, 2)]
	[InlineData("Soft3", 0, 3)]
	[InlineData("Turbo", 1, 1)]
	public void TheStoredFpsModeIsAppliedAtStart(string stored, int vSyncCount, int divisor)
	{
		var folder = Engine.NewFolder();
		Engine.Load(folder);
		PlayerPrefs.SetString("FPSMode", stored);
		// Setting both to -1 first proves that the second Load writes them.
		QualitySettings.vSyncCount = -1;
		Application.targetFrameRate = -1;

		Engine.Load(folder);

		Assert.Equal(vSyncCount, QualitySettings.vSyncCount);
		// The target is the refresh rate divided by the mode's divisor and rounded; for a 60 Hz
		// display, Soft2 gives 30 with vSync off, and VSync3 gives 20 with a vSync count of 3.
		Assert.Equal((int)Math.Round(Screen.currentResolution.refreshRate / (float)divisor), Application.targetFrameRate);
	}

	[Fact]
	public void AStoredKeyIsAppliedAtTheNextStartUntilTheKeysAreReset()
	{
		var folder = Engine.NewFolder();
		var game = Engine.Load(folder);
		// A first load stores a default path for each action under an N-prefixed key, such as q
		// for HeroAction.
		Assert.Equal("<Keyboard>/q", PlayerPrefs.GetString("NHeroAction"));
		// The stored binding takes effect only on the next Load, which the presses below check.
		game.Settings.StoreKeyBinding(game.inputActions.Main.EndTurn, "<Keyboard>/t");

		game = Engine.Load(folder);
		var endTurn = game.inputActions.Main.EndTurn;
		var turnsEnded = 0;
		endTurn.performed += _ => turnsEnded++;
		// After the reload, space no longer ends the turn and t does.
		InputSystem.Press("<Keyboard>/space");
		Assert.Equal(0, turnsEnded);
		InputSystem.Press("<Keyboard>/t");
		Assert.Equal(1, turnsEnded);

		var changes = new List<(InputAction, string)>();
		game.Settings.KeyBindingChanged += (action, path) => changes.Add((action, path));
		// Resetting restores space, notifies once per rebindable action with its first binding's
		// path, and stores space again.
		game.Settings.ResetKeys();
		InputSystem.Press("<Keyboard>/t");
		Assert.Equal(1, turnsEnded);
		InputSystem.Press("<Keyboard>/space");

		Assert.Equal(2, turnsEnded);
		Assert.Equal(game.inputActions.Main.Rebindable.Select(action => (action, action.bindings[0].path)), changes);
		Assert.Equal("<Keyboard>/space", PlayerPrefs.GetString("NEndTurn"));
	}

	[Fact]
	public void AClickedKeyBinderStoresTheNextKeyboardKeyButNotEscape()
	{
		var game = Engine.Load();
		var endTurn = game.inputActions.Main.EndTurn;
		var go = new GameObject("KeyBinder");
		go.SetActive(false);
		var background = go.AddComponent<Image>();
		var title = go.AddComponent<TextMeshProUGUI>();
		var keyName = new GameObject("KeyName").AddComponent<TextMeshProUGUI>();
		// Fields are filled while the object is inactive, so the binder starts with all of them
		// set when it is activated.
		var binder = Scene.Add<KeyBinder>(go, ("inputAction", new InputActionReference { action = endTurn }), ("actionTitle", title), ("keyName", keyName), ("background", background), ("game", game));
		go.SetActive(true);
		Host.Step();
		Assert.Equal("[ SPACE ]", keyName.text);

		// A right click does not start listening, so the next key leaves the stored binding on
		// space.
		binder.OnPointerClick(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Right });
		InputSystem.Press("<Keyboard>/leftArrow");
		Assert.Equal("<Keyboard>/space", PlayerPrefs.GetString("NEndTurn"));

		// A left click starts listening; after half a second the background shows at alpha 0.15.
		binder.OnPointerClick(new PointerEventData(EventSystem.current));
		Engine.Run(0.5f);
		Assert.Equal(0.15f, background.color.a, 3);
		// The mouse button and Escape are ignored while listening, and the label still shows
		// space.
		InputSystem.Press("<Mouse>/leftButton");
		InputSystem.Press("<Keyboard>/escape");
		Assert.Equal("[ SPACE ]", keyName.text);
		InputSystem.Press("<Keyboard>/leftArrow");
		Engine.Run(0.5f);

		// The arrow key is stored, shown by its symbol in brackets, and the highlight returns to
		// alpha 0.
		Assert.Equal("<Keyboard>/leftArrow", PlayerPrefs.GetString("NEndTurn"));
		Assert.Equal("[ ← ]", keyName.text);
		Assert.Equal(0f, background.color.a, 3);
		// The new key ends the turn at once.
		var performed = 0;
		endTurn.performed += _ => performed++;
		InputSystem.Press("<Keyboard>/space");
		InputSystem.Press("<Keyboard>/leftArrow");
		// Space no longer triggers the action, while the left arrow triggers it once.
		Assert.Equal(1, performed);
		// Listening ended with the first key, so t changes nothing.
		InputSystem.Press("<Keyboard>/t");
		Assert.Equal("<Keyboard>/leftArrow", PlayerPrefs.GetString("NEndTurn"));
	}

	[Theory]
	[InlineData("Français", SystemLanguage.Spanish)]
	[InlineData(null, SystemLanguage.French)]
	public void TheChosenLanguageIsLoadedFromItsCsv(string stored, SystemLanguage system)
	{
		var game = Engine.Load();
		// When a language is stored it wins over the system language; when none is stored, the
		// system's French is chosen.
		if (stored != null) game.Settings.Language = stored;
		Application.systemLanguage = system;
		// Writes CSVs for French and Danish plus a text file that must not be treated as a
		// language.
		Scene.Languages("Français", "Dansk");

		Scene.AddLanguageLoader(game, true);

		Assert.Equal("Français", LeanLocalization.CurrentLanguage);
		Assert.Equal("Étage, deux", LeanLocalization.GetTranslationText("Main/Floor"));
		Assert.Equal("Oui", "Settings/Yes".Localized());
		// The quoted field keeps its comma, and a key with no row returns the key itself.
		Assert.Equal("Settings/No", "Settings/No".Localized());
		Assert.Equal(("Français", true), (game.Settings.Language, game.Settings.IsLanguageSet));
		// The assertion sorts English first and the rest by ordinal, so it checks which languages
		// exist, not their order; notes.txt is not among them.
		Assert.Equal(new[] { "English", "Dansk", "Français" }, game.Languages.OrderBy(language => language != "English").ThenBy(language => language, StringComparer.Ordinal));
	}

	[Theory]
	[InlineData(false, true, "Languages folder not detected, aborting")]
	[InlineData(true, true, "Trying to load language Klingon but translation file not detected")]
	[InlineData(true, false, "Trying to load language Klingon but encountered exception. Resetting to English")]
	public void AnUnloadableLanguageFallsBackToEnglish(bool hasLanguagesFolder, bool leanLocalization, string error)
	{
		var game = Engine.Load();
		game.Settings.Language = "Klingon";
		// The three cases are: no Languages folder; a folder without a Klingon CSV; and a Klingon
		// CSV loaded with no LeanLocalization component present.
		Scene.Languages(hasLanguagesFolder ? new[] { leanLocalization ? "Dansk" : "Klingon" } : null);
		// Clearing the log leaves only messages from the loader's startup to match.
		Scene.Log.Clear();

		Scene.AddLanguageLoader(game, leanLocalization);

		// Each failure resets the setting to English, sets no current language and logs an error
		// from Awake.
		Assert.Equal("English", game.Settings.Language);
		Assert.Null(LeanLocalization.CurrentLanguage);
		Assert.Contains(Scene.Log, line => line.StartsWith("Error: [LeanLanguageLoader.Awake] " + error));
		// With no folder the list stays null; otherwise it holds English and the CSVs that were
		// found.
		Assert.Equal(hasLanguagesFolder ? new[] { "English", leanLocalization ? "Dansk" : "Klingon" } : null, game.Languages);
	}

	[Fact]
	public void GameSoundSetsTheBusVolumesFromSettingsAtStartAndOnUpdate()
	{
		var game = Engine.Load();
		game.Settings.MasterVolume = -0.5f;
		game.Settings.MusicVolume = -1f;
		game.Settings.EffectsVolume = -2f;
		var go = new GameObject("Sound");
		go.SetActive(false);
		var sound = Scene.Add<GameSound>(go, ("game", game));
		go.SetActive(true);
		Host.Step();

		// A bus volume is ten raised to the setting: -0.5 gives about 0.316, -1 gives 0.1 and -2
		// gives 0.01.
		Assert.Equal(MathF.Pow(10f, -0.5f), RuntimeManager.BusVolumes["bus:/"], 4);
		Assert.Equal(0.1f, RuntimeManager.BusVolumes["bus:/Music"], 4);
		Assert.Equal(0.01f, RuntimeManager.BusVolumes["bus:/Effects"], 5);

		game.Settings.MasterVolume = 0f;
		game.Settings.MusicVolume = -4f;
		game.Settings.EffectsVolume = -3f;
		// The update calls apply the new values: 0 gives 1, -4 gives 0.0001 and -3 gives 0.001.
		sound.UpdateMasterVolume();
		sound.UpdateMusicVolume();
		sound.UpdateEffectsVolume();

		Assert.Equal(1f, RuntimeManager.BusVolumes["bus:/"], 4);
		Assert.Equal(0.0001f, RuntimeManager.BusVolumes["bus:/Music"], 6);
		Assert.Equal(0.001f, RuntimeManager.BusVolumes["bus:/Effects"], 6);
	}

	[Fact]
	public void PointerAndGamepadInputSwitchTheInputMethodAtTheEndOfTheFrameAndAcrossARestart()
	{
		var game = Engine.Load();
		// A GameRestarter has to exist for the restart at the end of this test.
		new GameObject("Restarter").AddComponent<GameRestarter>();
		var swaps = new List<InputMethodSwapper.InputMethod>();
		InputMethodSwapper Swapper()
		{
			var go = new GameObject("Input");
			go.SetActive(false);
			var swapper = Scene.Add<InputMethodSwapper>(go, ("pointerAction", new InputAction("Point", "<Mouse>/position")), ("gamepadAction", new InputAction("Pad", "<Gamepad>/buttonSouth")));
			swapper.InputMethodSwapped += swaps.Add;
			go.SetActive(true);
			Host.Step();
			return swapper;
		}
		var swapper = Swapper();
		// A selected object is set here so the switch to the pointer can be shown to clear it.
		EventSystem.current.SetSelectedGameObject(new GameObject("Selected"));

		InputSystem.Press("<Mouse>/position");
		InputSystem.Press("<Gamepad>/buttonSouth");
		// Within a frame the last input wins at once: the method becomes Gamepad and the cursor
		// hides, but no event is raised yet.
		Assert.Equal((InputMethodSwapper.InputMethod.Gamepad, false), (swapper.Method, Cursor.visible));
		Assert.Empty(swaps);
		// The swap event is raised at the end of the frame; a second gamepad press in the next
		// frame does not raise it again.
		Host.Step();
		InputSystem.Press("<Gamepad>/buttonSouth");
		Host.Step();
		Assert.Equal(new[] { InputMethodSwapper.InputMethod.Gamepad }, swaps);

		InputSystem.Press("<Mouse>/position");
		Host.Step();
		Assert.Equal((InputMethodSwapper.InputMethod.Pointer, true), (swapper.Method, Cursor.visible));
		Assert.Equal(new[] { InputMethodSwapper.InputMethod.Gamepad, InputMethodSwapper.InputMethod.Pointer }, swaps);
		// Switching to the pointer shows the cursor and clears the selection.
		Assert.Null(EventSystem.current.currentSelectedGameObject);

		InputSystem.Press("<Gamepad>/buttonSouth");
		game.Restart(RestartTarget.MainMenu);
		// A swapper created after the restart starts with the gamepad that was last used before
		// it.
		Assert.Equal(InputMethodSwapper.InputMethod.Gamepad, Swapper().Method);
	}

	[Fact]
	public void WithoutAStoreTheGameCannotBeBought()
	{
		var game = Engine.Load();
		var screen = new GameObject("BuyScreen");
		screen.SetActive(false);
		var ok = new GameObject("Price");
		var notOk = new GameObject("Unavailable");
		notOk.SetActive(false);
		var go = new GameObject("BuyGame");
		go.SetActive(false);
		// Fields are filled on the inactive object, and the log is cleared so only messages from
		// activation onward are compared.
		Scene.Add<BuyGame>(go, ("thisScreen", screen.AddComponent<MenuScreen>()), ("purchaseOKObjects", new List<GameObject> { ok }), ("purchaseNotOKObjects", new List<GameObject> { notOk }));
		Scene.Log.Clear();
		go.SetActive(true);

		// Without a store the price objects are hidden and the unavailable objects are shown.
		Assert.Equal((false, true), (ok.activeSelf, notOk.activeSelf));
		Assert.Null(game.iap.GetProduct("pawnbarian"));
		game.iap.Buy("pawnbarian");
		// Two product lookups fail, one of them the explicit call above, and then Buy reports that
		// it is not initialized.
		Assert.Equal(new[] { "Warning: [IAP.GetProduct] Failed", "Warning: [IAP.GetProduct] Failed", "Warning: [IAP.Buy] Not initialized" }, Scene.Log);
		Assert.False(game.IsSupporter);
	}
}

/// <summary>
/// What the scene would hold: objects with their serialized fields filled, and the log.
/// </summary>
static class Scene
{
	/// <summary>
	/// Shared by every test; tests clear it before the step whose messages they check.
	/// </summary>
	public static readonly List<string> Log = new();

	/// <summary>
	/// The static constructor subscribes on first use of Scene, so messages logged before then are
	/// not captured.
	/// </summary>
	static Scene() => Host.Logged += Log.Add;

	/// <summary>
	/// Adds the component and then sets each named instance field, public or private, by
	/// reflection. A name that matches no field makes GetField return null, and SetValue then
	/// throws. Callers keep the GameObject inactive so the component's startup code sees the filled
	/// fields when it is activated.
	/// </summary>
	public static T Add<T>(GameObject go, params (string name, object value)[] fields) where T : Component
	{
		var component = go.AddComponent<T>();
		foreach (var (name, value) in fields)
		{
			typeof(T).GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(component, value);
		}
		return component;
	}

	/// <summary>
	/// A StreamingAssets folder whose Languages folder has a CSV for each language; none for null.
	/// </summary>
	public static void Languages(params string[] languages)
	{
		// The folder is placed under the current persistent data path, so each Engine.Load gets
		// its own copy.
		Application.streamingAssetsPath = Path.Combine(Application.persistentDataPath, "StreamingAssets");
		// Null leaves StreamingAssets without a Languages folder.
		if (languages == null) return;
		var folder = Path.Combine(Application.streamingAssetsPath, "Languages");
		Directory.CreateDirectory(folder);
		foreach (var language in languages)
		{
			// Every CSV holds the same two rows, one with a quoted value that contains a comma.
			File.WriteAllText(Path.Combine(folder, language + ".csv"), "Main/Floor,\"Étage, deux\"\nSettings/Yes,Oui\n");
		}
		// A non-CSV file sits in the folder to check that only CSVs are read as languages.
		File.WriteAllText(Path.Combine(folder, "notes.txt"), "not a language");
	}

	public static void AddLanguageLoader(Game game, bool leanLocalization)
	{
		var go = new GameObject("Localization");
		go.SetActive(false);
		// Without LeanLocalization present, loading a language that has a file ends in the
		// exception path.
		if (leanLocalization) go.AddComponent<LeanLocalization>();
		Add<LeanLanguageLoader>(go, ("game", game));
		// Activating the object runs the loader's startup, with the game field already set.
		go.SetActive(true);
	}
}
