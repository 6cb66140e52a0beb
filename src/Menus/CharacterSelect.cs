/*
 * Drives the character-select menu: one view per player type is built at startup, and buttons
 * cycle the selected character and chain level, which are written back to the game and its
 * settings. UpdateChosenPlayer rebuilds the description, shows the buy button or unlock notice
 * when needed, and clamps the chain level to what the character allows. It then calls
 * UpdateChosenChain, which recolors crowns and chains and refreshes the chain text through
 * ShowChainDescription. Several builders share the one Strings.StringBuilder, so each clears it
 * first, and a result must be taken with ToString before another builder runs.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using FMODUnity;
using Goodies;
using Lean.Localization;
using Pawnbarian.Core;
using Pawnbarian.Presentation;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Pawnbarian.Menus
{
	public class CharacterSelect : MenuScreen
	{
		[SerializeField]
		Game game;

		[SerializeField]
		Pawnbarian.Presentation.ChainFx[] chains;

		[SerializeField]
		TextMeshProUGUI playerDescription;

		Dictionary<PlayerType, PlayerView> viewByPlayerType = new();

		[SerializeField]
		Transform characterViews;

		[SerializeField]
		TextMeshProUGUI chainInfo;

		[SerializeField]
		Button chainPrevious, chainNext;

		[SerializeField]
		List<CanvasGroup> lockedCharacterCanvasGroups;

		[SerializeField]
		CanvasGroup buyButtonCanvasGroup;

		[SerializeField]
		TextMeshProUGUI deck;

		[SerializeField]
		List<Image> crowns;

		/// <summary>
		/// Views start at this scale while transparent; the selected view tweens down to scale 1
		/// and the outgoing one back up to this scale, both over characterTransitionTime seconds.
		/// </summary>
		float characterTransitionScale = 1.1f, characterTransitionTime = 0.3f;

		/// <summary>
		/// Null until the first UpdateChosenPlayer, which is why the outgoing-view tween is
		/// guarded.
		/// </summary>
		PlayerView currentView;

		protected override void Start()
		{
			foreach (var playerType in game.PlayerTypes)
			{
				// Each view is spawned transparent and enlarged so that selecting it later
				// animates it in.
				var view = Instantiate(playerType.ViewPrefab, characterViews).GetComponent<PlayerView>();
				view.transform.localPosition = Vector3.zero;
				view.transform.localScale = characterTransitionScale * Vector3.one;
				view.Image.SetAlpha(0f);

				viewByPlayerType[playerType] = view;
			}

			// Startup mode snaps the chosen view in without tweens and with chain sounds off.
			UpdateChosenPlayer(true);

			chainPrevious.onClick.AddListener(() => NextChain(false));
			chainNext.onClick.AddListener(() => NextChain(true));

			base.Start();

			// Deactivated after the base Start has run, so the screen stays hidden until Show.
			gameObject.SetActive(false);
		}

		public override void Show(bool isInstant = false)
		{
			base.Show(isInstant);

			// Chains are refreshed here without sound; UpdateChosenPlayer then refreshes them
			// again as part of its own update.
			UpdateChosenChain(false);
			UpdateChosenPlayer(false);

			RuntimeManager.PlayOneShot(game.PlayerType.SfxIntro);
		}

		public override void Hide(bool isInstant = false)
		{
			// Every chain is hidden before the base hide runs.
			foreach (var chain in chains)
			{
				chain.Hide(false, false);
			}

			base.Hide(isInstant);
		}

		public void NextCharacter(bool cycleForwards)
		{
			// Finds the selected character's position and steps it with wrap-around, e.g. with 4
			// types, index 3 forward gives (3 + 1) modulo 4 = 0; the choice is also saved to
			// settings.
			var charIndex = game.PlayerTypes.FindIndex(playerType => playerType.Id == game.PlayerTypeId);
			var direction = cycleForwards ? 1 : -1;

			charIndex = (charIndex + direction).Modulo(game.PlayerTypes.Count);

			game.PlayerTypeId = game.PlayerTypes[charIndex].Id;
			game.Settings.SelectedCharacter = game.PlayerTypeId;

			UpdateChosenPlayer();

			RuntimeManager.PlayOneShot(game.PlayerType.SfxIntro);
		}

		public void NextChain(bool cycleForwards)
		{
			// Stepping back never goes below 0, and outside the demo stepping forward stops at
			// MaxChainLevel, so the Modulo step only changes the value in the demo, where any move
			// ends in the hint anyway. A level above what the character has unlocked shows the
			// hint instead; e.g. with MaxChainAvailable 2, level 2 forward gives 3, the hint
			// appears and ChainLevel stays 2.
			var chainLevel = game.ChainLevel;
			var direction = cycleForwards ? 1 : -1;

			chainLevel += direction;

			if (chainLevel < 0)
			{
				return;
			}

			if (chainLevel > game.MaxChainLevel && !game.isDemo)
			{
				return;
			}

			chainLevel = chainLevel.Modulo(game.MaxChainLevel + 1);

			if (chainLevel > game.MaxChainAvailable() || game.isDemo)
			{
				ShowChainHint();
				return;
			}

			game.ChainLevel = chainLevel;
			game.Settings.SelectedChain = game.ChainLevel;
			UpdateChosenChain();
		}

		void UpdateChosenPlayer(bool isStartup = false)
		{
			var chosenType = game.PlayerType;
			var chosenView = viewByPlayerType[chosenType];

			// The name is also set as the CHARACTER token so other localized text can insert it.
			var name = LeanLocalization.GetTranslationText(chosenType.Id ?? "");
			LeanLocalization.SetToken("CHARACTER", name, true);
			var flavor = LeanLocalization.GetTranslationText(chosenType.Id + "Flavor");
			var rules = LeanLocalization.GetTranslationText(chosenType.Id + "Rules");
			// The deck string is built before sb.Clear because BuildDeckString uses the same
			// shared StringBuilder; building it later would wipe the text assembled here.
			var deckString = BuildDeckString(chosenType);

			var sb = Strings.StringBuilder;
			sb.Clear();

			sb.Append("<style=\"H1-outline\">");
			sb.Append(name);
			sb.Append("</style>");
			sb.AppendLine();

			sb.Append("<i>");
			sb.Append(flavor);
			sb.Append("</i>");

			sb.Append("<style=\"Spacer\">");

			// Three cases: a character disabled in the demo offers the buy button, an unlocked one
			// shows its deck, rules and info groups, and a locked one shows only the unlock
			// notice.
			if (game.isDemo && game.PlayerType.disableInDemo)
			{
				ShowBuyButton();
				HideCharacterInfo();
				var locked = LeanLocalization.GetTranslationText("Menu/LockedInDemo");
				sb.Append(locked);
				playerDescription.text = sb.ToString();
			}
			else if (game.IsCharacterUnlocked(game.PlayerType.Id))
			{
				HideBuyButton();
				ShowCharacterInfo();
				sb.Append(deckString);
				sb.Append("<style=\"Spacer\">");
				sb.Append(rules);
				playerDescription.text = sb.ToString();
			}
			else
			{
				HideBuyButton();
				HideCharacterInfo();
				var locked = LeanLocalization.GetTranslationText("PlayerType/NeedsUnlock");
				sb.Append(locked);
			}

			playerDescription.text = sb.ToString();

			// Switching characters can leave a chain level this character cannot use, so it is
			// lowered to the highest available one before the chains are redrawn.
			if (!game.IsChainAvailable(game.ChainLevel))
			{
				game.ChainLevel = game.MaxChainAvailable();
			}

			var shouldPlaySound = !isStartup;
			UpdateChosenChain(shouldPlaySound);

			if (isStartup)
			{
				chosenView.Image.SetAlpha(1f);
				playerDescription.SetAlpha(1f);
				currentView = chosenView;
				currentView.transform.localScale = Vector3.one;
			}
			else
			{
				// Running tweens on both views are killed first so rapid switching does not leave
				// conflicting scale or fade tweens.
				if (currentView != null)
				{
					DOTween.Kill(currentView);
					DOTween.Kill(currentView.Image);
					currentView.transform.DOScale(characterTransitionScale, characterTransitionTime);
					currentView.Image.DOFade(0f, characterTransitionTime);
				}

				DOTween.Kill(chosenView);
				DOTween.Kill(chosenView.Image);
				chosenView.transform.DOScale(1f, characterTransitionTime).SetEase(Ease.OutBack);
				chosenView.Image.DOFade(1f, characterTransitionTime);

				currentView = chosenView;

				DOTween.Kill(playerDescription);
				// The description restarts from transparent so each change fades in anew.
				playerDescription.SetAlpha(0f);
				playerDescription.DOFade(1f, characterTransitionTime);
			}
		}

		void UpdateChosenChain(bool playSound = true)
		{
			var maxChainAvailable = game.MaxChainAvailable();

			// Crown d stands for Dungeons[d + 1], so the first dungeon has no crown and crowns
			// needs at least Dungeons.Count - 1 entries; gold marks a dungeon conquered at the
			// current chain level, and alpha stays 0.2 either way.
			for (var d = 0; d < game.Dungeons.Count - 1; d++)
			{
				var dungeon = game.Dungeons[d + 1];
				var conquered = game.IsDungeonConquered(game.PlayerType, game.ChainLevel, dungeon);

				var crown = crowns[d];
				var color = conquered ? Colors.Gold : Colors.Mid;
				color.a = 0.2f;

				DOTween.Kill(crown);
				crown.DOColor(color, 0.1f);
			}

			var maxChainConquered = game.MaxChainConquered(game.PlayerType);

			// Chains count from 1: chain i is shown when i <= ChainLevel and gold when i <=
			// maxChainConquered, e.g. ChainLevel 3 shows chains[0] to chains[2].
			for (var i = 1; i < chains.Length + 1; i ++)
			{
				var chain = chains[i - 1];
				if (i <= game.ChainLevel)
				{
					chain.Show(playSound: playSound);
				}
				else
				{
					chain.Hide(playSound: playSound);
				}

				if (i > maxChainConquered)
				{
					chain.ColorBase();
				}
				else
				{
					chain.ColorGold();
				}
			}

			ShowChainDescription();
		}

		public void ShowChainDescription()
		{
			var name = LeanLocalization.GetTranslationText($"Chain/{game.ChainLevel}");
			var descr = LeanLocalization.GetTranslationText($"Chain/{game.ChainLevel}Description");

			var sb = Strings.StringBuilder;
			sb.Clear();

			// A conquered chain wraps both title and description in the Gold style.
			var conquered = game.IsChainConquered(game.PlayerType, game.ChainLevel);

			if (conquered)
			{
				sb.Append("<style=\"Gold\">");
			}

			sb.Append("<style=\"H1-outline\">");
			sb.Append(name);
			sb.Append("</style>");
			sb.AppendLine();
			sb.Append(descr);

			if (conquered)
			{
				sb.Append("</style>");
			}

			chainInfo.text = sb.ToString();

			// Killing earlier tweens before resetting alpha lets quick repeated changes restart
			// the fade cleanly.
			DOTween.Kill(chainInfo);
			chainInfo.alpha = 0f;
			chainInfo.DOFade(1f, characterTransitionTime);
		}

		public void ShowChainHint()
		{
			if (game.isDemo)
			{
				chainInfo.text = LeanLocalization.GetTranslationText("Menu/LockedInDemoChain");
			}
			else
			{
				chainInfo.text = LeanLocalization.GetTranslationText("Menu/ChainHint");
			}

			DOTween.Kill(chainInfo);
			chainInfo.alpha = 0f;
			chainInfo.DOFade(1f, characterTransitionTime);
			// The hint stays for the two seconds of this scale tween, then the regular chain
			// description replaces it.
			chainInfo.DOScale(1f, 2f).OnComplete(() => ShowChainDescription());
		}

		void HideCharacterInfo()
		{
			// Hidden groups stop taking input and snap to alpha 0 at once, while ShowCharacterInfo
			// fades them back in.
			foreach (var group in lockedCharacterCanvasGroups)
			{
				group.interactable = false;
				group.blocksRaycasts = false;
				DOTween.Kill(group);
				group.alpha = 0f;
			}
		}

		void ShowCharacterInfo()
		{
			foreach (var group in lockedCharacterCanvasGroups)
			{
				group.interactable = true;
				group.blocksRaycasts = true;
				DOTween.Kill(group);
				group.DOFade(1f, characterTransitionTime);
			}
		}

		void HideBuyButton()
		{
			// Mirrors HideCharacterInfo: no input, instant alpha 0, with ShowBuyButton fading it
			// back in.
			buyButtonCanvasGroup.interactable = false;
			buyButtonCanvasGroup.blocksRaycasts = false;
			DOTween.Kill(buyButtonCanvasGroup);
			buyButtonCanvasGroup.alpha = 0f;
		}

		void ShowBuyButton()
		{
			buyButtonCanvasGroup.interactable = true;
			buyButtonCanvasGroup.blocksRaycasts = true;
			DOTween.Kill(buyButtonCanvasGroup);
			buyButtonCanvasGroup.DOFade(1f, characterTransitionTime);
		}

		/// <summary>
		/// Each card's inline representation is built in a first pass and appended in a second, all
		/// inside a 125% size tag; the caller must take the result before the shared builder is
		/// reused.
		/// </summary>
		string BuildDeckString(PlayerType chosenType)
		{
			var sb = Strings.StringBuilder;
			sb.Clear();
			sb.Append("<size=125%>");

			foreach (var card in chosenType.Decklist)
			{
				card.BuildInlineRepresentationString();
			}

			for (var i = 0; i < chosenType.Decklist.Count; i++)
			{
				var card = chosenType.Decklist[i];
				sb.Append(card.InlineRepresentation);
			}

			sb.Append("</size>");
			return sb.ToString();
		}
	}
}
