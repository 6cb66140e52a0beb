/*
 * Tests menu and presentation components driven by the Engine harness, which advances frames and
 * time. The cases are a button's scale under hover and selection, the transition view blocking the
 * board while a floor message shows, a menu screen hidden in the frame it was shown, and the
 * tutorial button pressed early. Each component is built on a bare GameObject, with Scene.Add
 * attaching it together with named values.
 */
using System.Collections.Generic;
using Pawnbarian.Core;
using Pawnbarian.Menus;
using Pawnbarian.Presentation;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

public class ViewTests
{
	static void AddInputMethodSwapper()
	{
		var go = new GameObject("Input");
		// The object stays inactive while the swapper and its two actions are attached, so the
		// component is enabled only after its values are set.
		go.SetActive(false);
		Scene.Add<InputMethodSwapper>(go, ("pointerAction", new InputAction("Point", "<Mouse>/position")), ("gamepadAction", new InputAction("Pad", "<Gamepad>/buttonSouth")));
		go.SetActive(true);
	}

	static BouncyButton NewButton()
	{
		var go = new GameObject("Button");
		go.AddComponent<Image>();
		return go.AddComponent<BouncyButton>();
	}

	[Fact]
	public void AButtonHoveredAndSelectedGrowsOnceAndShrinksBack()
	{
		Engine.Load();
		var button = NewButton();
		button.OnPointerEnter(new PointerEventData(EventSystem.current));
		EventSystem.current.SetSelectedGameObject(button.gameObject);
		Engine.Run(0.5f);
		// Hover and selection together give a scale of 1.2, so the two growths do not add up.
		Assert.Equal(1.2f, button.transform.localScale.x, 3);

		EventSystem.current.SetSelectedGameObject(null);
		button.OnPointerExit(new PointerEventData(EventSystem.current));
		Engine.Run(0.5f);
		// Only after both hover and selection end does the scale return to 1.
		Assert.Equal(1f, button.transform.localScale.x, 3);
	}

	[Fact]
	public void TheFloorMessageBlocksTheBoardUntilItFadesOut()
	{
		Engine.Load();
		var go = new GameObject("Transition");
		var group = go.AddComponent<CanvasGroup>();
		var view = Scene.Add<TransitionView>(go, ("canvasGroup", group), ("message", new GameObject("Message").AddComponent<TextMeshProUGUI>()));
		view.ShowFloor(Engine.Asset<Dungeon>("Dungeon/Crypt"), 0, true);
		Engine.Run(1.5f);
		// After 1.5 seconds the message is still up and blocks raycasts; after 3 seconds it has
		// faded to alpha 0 and stopped blocking.
		Assert.True(group.blocksRaycasts);
		Engine.Run(1.5f);
		Assert.Equal((false, 0f), (group.blocksRaycasts, group.alpha));
	}

	[Fact]
	public void AScreenHiddenInTheFrameItIsShownIgnoresTheExitKey()
	{
		Engine.Load();
		AddInputMethodSwapper();
		var previous = new GameObject("Previous");
		// The previous screen starts inactive, so a back navigation would show as it becoming
		// active.
		previous.SetActive(false);
		var go = new GameObject("Screen");
		var screen = Scene.Add<MenuScreen>(go, ("canvasGroup", go.AddComponent<CanvasGroup>()), ("previousMenuScreen", Scene.Add<MenuScreen>(previous, ("canvasGroup", previous.AddComponent<CanvasGroup>()))));
		// A step before Show lets the screens finish their setup.
		Host.Step();
		screen.Show(true);
		screen.Hide(true);
		Host.Step();
		// Escape after a Show and Hide in one frame must not return to the previous screen.
		InputSystem.Press("<Keyboard>/escape");
		Assert.False(previous.activeSelf);
	}

	[Fact]
	public void TheTutorialButtonPressedEarlyLeavesTheInputOn()
	{
		var game = Engine.Begin(dungeon: "Tutorial");
		AddInputMethodSwapper();
		var button = NewButton();
		var view = Scene.Add<TutorialView>(new GameObject("Tutorial"), ("tooltip", new GameObject("Text").AddComponent<TextMeshProUGUI>()), ("button", button), ("discardElements", new List<GameObject>()));
		// The view is bound when the game starts, as the scene would do.
		game.StartingGame += () => view.Bind(game, null);
		game.StartGame(false);
		Assert.True(Engine.RunUntil(() => button.gameObject.activeSelf));
		button.OnSubmit(new BaseEventData(EventSystem.current));
		Assert.False(game.IsTutorialLocked);
		Engine.Run(3f);
		// Three seconds after the early press, nothing has turned the end-turn input off again.
		Assert.True(game.inputActions.Main.EndTurn.enabled);
	}
}
