/*
 * Bottom text panel with two modes chosen in Bind. With a tutorial, it shows each step's text and
 * an optional button, and it disables the game's input until the button is pressed. Without one,
 * it stays hidden and records chain and character unlocks from game events. It then shows a run
 * summary when the victory floor spawns. When the first floor past the dungeon's last one starts,
 * it fades out and brings back the discard elements.
 */
using DG.Tweening;
using Goodies;
using Lean.Localization;
using Pawnbarian.Core;
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Pawnbarian.Presentation
{
    public class TutorialView : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI tooltip;
        [SerializeField] private BouncyButton button;
        [SerializeField] private List<GameObject> discardElements;
        /// <summary>
        /// Holds the current step's transition, so a newer step can kill it before its text swap
        /// runs.
        /// </summary>
        private Sequence tweenSequence;
        private Game game;
        private int oldMaxChain;
        /// <summary>
        /// Null means no chain was unlocked this run; it is set by the UnlockedChain event and read
        /// by the victory summary.
        /// </summary>
        private int? newMaxChain;
        private bool unlockedCharacter;
        private float fadeDuration = .5f;
        

        public void Bind(Game game, Views views)
        {
            this.game = game;
            // Starts with no text and no button in both modes.
            tooltip.text = "";
            button.gameObject.SetActive(false);

            if (game.Tutorial != null)
            {
                gameObject.SetActive(true);
                HideDiscard();
                game.Tutorial.TutorialProgressed += OnTutorialProgressed;
                // Pressing the button is the only shown way to clear the tutorial lock.
                button.onClick.AddListener(() =>
                {
                    ProgressWithButton(game);
                });
            }
            else
            {
                gameObject.SetActive(false);
                game.SpawnedVictoryFloor += OnSpawnedVictoryFloor;
                game.StartingFloor += OnStartingFloor;
                game.UnlockedChain += (characterId, oldChain, newChain) =>
                {
                    oldMaxChain = oldChain;
                    newMaxChain = newChain;
                };
                game.UnlockedCharacter += () =>
                {
                    unlockedCharacter = true;
                };

                var rectTransform = GetComponent<RectTransform>();
                // In summary mode the panel is moved to anchored y 0, keeping its x.
                rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, 0);
            }

            InputMethodSwapper.instance.InputMethodSwapped += OnInputMethodSwapped;
        }

        private void HideDiscard()
        {
            foreach (var go in discardElements)
            {
                go.SetActive(false);
            }
        }

        private void OnInputMethodSwapped(InputMethodSwapper.InputMethod obj)
        {
            // When input switches away from the pointer while the button is showing, it is
            // selected, so it can be submitted without a pointer.
            if (InputMethodSwapper.instance.Method == InputMethodSwapper.InputMethod.Pointer)
            {
                return;
            }

            if (!button.gameObject.activeSelf)
            {
                return;
            }

            EventSystem.current.SetSelectedGameObject(button.gameObject);
        }

        private void OnTutorialProgressed(string tutorialText, bool showButton)
        {
            // Killing without completing stops the old step's pending callback from writing its
            // stale text over this one.
            tweenSequence.Kill(false);

            // Fades the text out over 0.5 s, swaps the text and button while it is invisible, then
            // fades back in over 0.5 s.
            tweenSequence = DOTween.Sequence()
                .Append(tooltip.DOFade(0, fadeDuration))
                .AppendCallback(() =>
                {
                    tooltip.text = tutorialText;
                    button.gameObject.SetActive(showButton);
                    
                    // This inner sequence is not stored in tweenSequence, so a later step cannot
                    // kill it. Its callback can still fire 2 s after text for a newer step has
                    // replaced it, or after the button was pressed, so it locks only while a
                    // step still waits for the button.
                    DOTween.Sequence()
                    .AppendInterval(2)
                    .AppendCallback(() =>
                    {
                        if (showButton && game.IsTutorialLocked)
                        {
                            // The game's input actions stay disabled while the button is selected;
                            // ProgressWithButton turns them back on.
                            game.inputActions.Disable();
                            EventSystem.current.SetSelectedGameObject(button.gameObject);
                        }
                    })
                            .Append(button.transform.DOScale(0, .5f).From().SetEase(Ease.OutBack));
                })
                .Append(tooltip.DOFade(1, fadeDuration));
        }

        /// <summary>
        /// Undoes the lock. If the button is pressed within the 2 s delay, IsTutorialLocked is
        /// already false, so the delayed callback skips locking.
        /// </summary>
        private void ProgressWithButton(Game game)
        {
            game.IsTutorialLocked = false;
            button.gameObject.SetActive(false);
            game.inputActions.Enable();
        }

        /// <summary>
        /// Builds a centred summary in the shared StringBuilder: a gold H1 header, the character,
        /// dungeon and chain level, then turn, kill and damage totals, and any unlocks recorded
        /// during the run.
        /// </summary>
        private void OnSpawnedVictoryFloor()
        {
            var stringBuilder = Strings.StringBuilder;
            stringBuilder.Clear();

            stringBuilder.Append($"<align=\"center\">");

            //Header
            stringBuilder.Append($"<style=\"H1\">");
            stringBuilder.Append($"<style=\"Gold\">");
            stringBuilder.Append(LeanLocalization.GetTranslationText($"Menu/DungeonConquered"));
            stringBuilder.Append($"</style>");
            stringBuilder.Append($"</style>");
            stringBuilder.AppendLine();

            stringBuilder.AppendLine(LeanLocalization.GetTranslationText(game.PlayerType.Id));
            stringBuilder.AppendLine(LeanLocalization.GetTranslationText(game.Dungeon.Id));
            stringBuilder.Append(LeanLocalization.GetTranslationText($"Chain/{game.ChainLevel}"));

            stringBuilder.Append($"<style=\"Spacer\">");

            // Each token is set just before the lookup that uses it, since the translation
            // substitutes the tokens' current values.
            LeanLocalization.SetToken("TOTAL_TURNS", game.Player.TotalTurns.ToString());
            stringBuilder.AppendLine(LeanLocalization.GetTranslationText($"Main/TotalTurns"));

            LeanLocalization.SetToken("TOTAL_KILLS", game.Player.TotalKills.ToString());
            stringBuilder.AppendLine(LeanLocalization.GetTranslationText($"Main/TotalKills"));

            LeanLocalization.SetToken("TOTAL_DAMAGE_TAKEN", game.Player.TotalDamageTaken.ToString());
            LeanLocalization.SetToken("TOTAL_DAMAGE_SHIELDED", game.Player.TotalDamageShielded.ToString());
            stringBuilder.Append(LeanLocalization.GetTranslationText($"Main/TotalDamage"));

            stringBuilder.Append($"<style=\"Spacer\">");

            if (unlockedCharacter)
            {
                stringBuilder.Append($"<b>{LeanLocalization.GetTranslationText($"Main/UnlockedCharacters")}</b>");
                stringBuilder.AppendLine();
            }

            if (newMaxChain.HasValue)
            {
                // The translations are resolved into the tokens first, so Main/UnlockedChain
                // receives readable names instead of ids.
                LeanLocalization.SetToken("CHARACTER", LeanLocalization.GetTranslationText(game.Player.Id));
                stringBuilder.Append("<b>");
                LeanLocalization.SetToken("CHAIN", LeanLocalization.GetTranslationText($"Chain/{newMaxChain}"));
                stringBuilder.Append(LeanLocalization.GetTranslationText($"Main/UnlockedChain"));
                stringBuilder.Append("</b>");
                stringBuilder.AppendLine();
            }

            stringBuilder.Append($"</align>");

            tooltip.text = stringBuilder.ToString();
            // Alpha is reset to 0 before activating the panel, so the summary always fades in over
            // 0.5 s.
            tooltip.alpha = 0;
            tooltip.DOFade(1, fadeDuration);
            gameObject.SetActive(true);
            HideDiscard();
        }

        public void OnStartingFloor(Dungeon dungeon, int floorIndex,  bool isGameStart)
        {
            if (isGameStart)
            {
                return;
            }

            // Acts only on the first gauntlet floor, which is index 5 when the dungeon has 5
            // floors, and never at game start.
            if (floorIndex != dungeon.FloorCount)
            {
                return;
            }

            // The text fades over 1 s before the panel is deactivated, while the discard elements
            // are shown at once.
            tooltip.DOFade(0, 1).OnComplete(() =>
            {
                gameObject.SetActive(false);
            });

            foreach (var go in discardElements)
            {
                go.SetActive(true);
            }

        }
    }
}
