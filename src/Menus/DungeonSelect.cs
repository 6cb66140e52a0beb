/*
 * Runs the dungeon-selection carousel, letting the player cycle through the dungeons the game
 * reports as available and setting the game's chosen dungeon. Show builds one hidden view per
 * dungeon on its first call, falls back to an available dungeon if needed, then refreshes the
 * display. NextDungeon steps through the available list, stores the choice in settings and
 * refreshes the same way. UpdateChosenDungeon cross-fades from the view held in currentView to the
 * new one and shows one of three info states: locked in the demo, tutorial, or conquered/not
 * conquered with a tinted crown.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using FMODUnity;
using Goodies;
using Pawnbarian.Core;
using Pawnbarian.Presentation;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Pawnbarian.Menus
{
    public class DungeonSelect : MenuScreen
    {
        [SerializeField] Game game;
        [SerializeField] TextMeshProUGUI dungeonName;
        [SerializeField] TextMeshProUGUI dungeonDescription;
        [SerializeField] TextMeshProUGUI dungeonInfo;
        [SerializeField] Image crown;
        [SerializeField] Transform dungeonViews;
        [SerializeField] Button dungeonPrevious;
        [SerializeField] Button dungeonNext;
        [SerializeField] TextMeshProUGUI existingRunInfo;
        [SerializeField] List<CanvasGroup> lockedDungeonCanvasGroups;
        [SerializeField] CanvasGroup buyButtonCanvasGroup;

        /// <summary>
        /// Holds one view per dungeon in game.Dungeons. SetupViews fills it once, and
        /// UpdateChosenDungeon assumes game.Dungeon always has an entry.
        /// </summary>
        Dictionary<Dungeon, CanvasGroup> viewByDungeon = new();
        CanvasGroup currentView;
        /// <summary>
        /// Views rest at this enlarged scale while hidden and shrink to 1 when chosen, so an
        /// outgoing view grows back to it while fading out.
        /// </summary>
        float dungeonTransitionScale = 1.1f;
        float dungeonTransitionTime = 0.3f;
        List<Dungeon> availableDungeons;

        void SetupViews()
        {
            // The CHARACTER token is set before the early return, so it tracks the current
            // character on every Show even when the views already exist.
            string playerName = game.PlayerType.Id.Localized();
            Lean.Localization.LeanLocalization.SetToken("CHARACTER", playerName);

            if (viewByDungeon.Count > 0) return;
            foreach (var dungeon in game.Dungeons)
            {
                var viewGo = Instantiate(dungeon.viewPrefab, dungeonViews);
                var view = viewGo.GetComponent<CanvasGroup>();
                // Each new view starts centered, enlarged, transparent and inactive, so the first
                // UpdateChosenDungeon tween brings it in from that state.
                view.transform.localPosition = Vector3.zero;
                view.transform.localScale = dungeonTransitionScale * Vector3.one;
                view.alpha = 0;
                view.gameObject.SetActive(false);
                viewByDungeon[dungeon] = view;
            }
        }

        public override void Show(bool isInstant = false)
        {
            base.Show(isInstant);
            SetupViews();
            availableDungeons = game.GetAvailableDungeons().ToList();
            // If the stored dungeon is not available, the first available one is used; First
            // throws on an empty list.
            if (!availableDungeons.Contains(game.Dungeon))
            {
                game.DungeonId = availableDungeons.First().Id;
            }

            UpdateChosenDungeon();
            AdjustExistingRunInfo();
            RuntimeManager.PlayOneShot(game.Dungeon.sfxIntro);
        }

        public void NextDungeon(bool cycleForwards)
        {
            // Show must run first, so that availableDungeons is set and contains game.DungeonId.
            // Stepping past the end wraps around: with 3 dungeons, index 2 forward gives 3, and
            // Modulo reduces it to 0.
            var index = availableDungeons.FindIndex(dungeon => dungeon.Id == game.DungeonId);
            var delta = cycleForwards ? 1 : -1;
            index = (index + delta).Modulo(availableDungeons.Count);
            game.DungeonId = availableDungeons[index].Id;
            // Only this path writes the choice to settings; Show's fallback changes game.DungeonId
            // alone.
            game.Settings.SelectedDungeon = game.DungeonId;
            UpdateChosenDungeon();
            RuntimeManager.PlayOneShot(game.Dungeon.sfxIntro);
        }

        void UpdateChosenDungeon()
        {
            var dungeon = game.Dungeon;
            var dungeonView = viewByDungeon[dungeon];
            // On the first call no view is current, so only the incoming view animates.
            if (currentView != null)
            {
                // Captured in a local so the OnComplete closure still deactivates this view after
                // currentView has moved on.
                var previousView = currentView;
                previousView.DOKill();
                previousView.transform.DOScale(dungeonTransitionScale, dungeonTransitionTime);
                previousView.DOFade(0, dungeonTransitionTime).OnComplete(() => previousView.gameObject.SetActive(false));
            }

            dungeonView.gameObject.SetActive(true);
            // Killing this group's tweens also drops any pending fade-out with its OnComplete, so
            // a view re-chosen mid-fade is not switched off afterwards.
            dungeonView.DOKill();
            // OutBack overshoots slightly past 1 before settling.
            dungeonView.transform.DOScale(1, dungeonTransitionTime).SetEase(Ease.OutBack);
            dungeonView.DOFade(1, dungeonTransitionTime);
            currentView = dungeonView;

            dungeonName.text = dungeon.Id.Localized();
            dungeonName.DOKill();
            // Dropping alpha to 0 before fading makes every switch visibly refresh the name, even
            // when the text is unchanged.
            dungeonName.SetAlpha(0);
            dungeonName.DOFade(1, dungeonTransitionTime);

            // The description key is the dungeon id followed by "Flavor".
            var description = $"{dungeon.Id}Flavor".Localized();
            dungeonDescription.text = description;
            dungeonDescription.DOKill();
            dungeonDescription.SetAlpha(0);
            dungeonDescription.DOFade(1, dungeonTransitionTime);

            // Demo-locked dungeons hide the info groups and offer the buy button instead, and
            // their crown fades out.
            if (game.isDemo && dungeon.disableInDemo)
            {
                HideDungeonInfo();
                ShowBuyButton();
                dungeonInfo.color = Pawnbarian.Presentation.Colors.White;
                dungeonInfo.text = "Menu/LockedInDemo".Localized();
                crown.DOKill();
                crown.DOFade(0, 0.1f);
            }
            else if (game.Dungeon.isTutorial)
            {
                ShowDungeonInfo();
                HideBuyButton();
                dungeonInfo.text = "";
                crown.DOKill();
                crown.DOFade(0, 0.1f);
            }
            else
            {
                ShowDungeonInfo();
                // Conquest is checked per character type and chain level, so the same dungeon can
                // read as conquered for one combination and not for another.
                if (game.IsDungeonConquered(game.PlayerType, game.ChainLevel, game.Dungeon))
                {
                    dungeonInfo.color = Colors.Gold;
                    dungeonInfo.text = $"Menu/DungeonConquered".Localized();
                    var crownColor = Colors.Gold;
                    // Only the crown's alpha is lowered, so it shows as a faint gold or mid-tone
                    // tint.
                    crownColor.a = 0.2f;
                    crown.DOKill();
                    crown.DOColor(crownColor, 0.1f);
                }
                else
                {
                    dungeonInfo.color = Colors.White;
                    dungeonInfo.text = $"Menu/DungeonNotConquered".Localized();
                    var crownColor = Colors.Mid;
                    crownColor.a = 0.2f;
                    crown.DOKill();
                    crown.DOColor(crownColor, 0.1f);
                }
            }

            // Runs after every branch, so the info line always fades in from zero, including the
            // empty tutorial text.
            dungeonInfo.DOKill();
            dungeonInfo.SetAlpha(0);
            dungeonInfo.DOFade(1, dungeonTransitionTime);
        }

        void AdjustExistingRunInfo()
        {
            // Shown only when saved run data exists; this is checked on Show, not on every dungeon
            // switch.
            existingRunInfo.gameObject.SetActive(game.RunDataExists);
        }

        void HideDungeonInfo()
        {
            // Hiding is immediate, while ShowDungeonInfo fades in. Hidden groups also stop taking
            // input and raycasts, so their controls cannot be clicked.
            foreach (var canvasGroup in lockedDungeonCanvasGroups)
            {
                canvasGroup.interactable = false;
                canvasGroup.blocksRaycasts = false;
                canvasGroup.DOKill();
                canvasGroup.alpha = 0;
            }
        }

        void ShowDungeonInfo()
        {
            foreach (var canvasGroup in lockedDungeonCanvasGroups)
            {
                canvasGroup.interactable = true;
                canvasGroup.blocksRaycasts = true;
                canvasGroup.DOKill();
                canvasGroup.DOFade(1, dungeonTransitionTime);
            }
        }

        void HideBuyButton()
        {
            // Mirrors HideDungeonInfo: the buy button vanishes at once and stops receiving clicks.
            buyButtonCanvasGroup.interactable = false;
            buyButtonCanvasGroup.blocksRaycasts = false;
            buyButtonCanvasGroup.DOKill();
            buyButtonCanvasGroup.alpha = 0;
        }

        void ShowBuyButton()
        {
            buyButtonCanvasGroup.interactable = true;
            buyButtonCanvasGroup.blocksRaycasts = true;
            buyButtonCanvasGroup.DOKill();
            buyButtonCanvasGroup.DOFade(1, dungeonTransitionTime);
        }
    }
}
