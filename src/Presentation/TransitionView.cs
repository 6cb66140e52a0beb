/*
 * Full-screen overlay that fades a CanvasGroup in, optionally with a message, and blocks raycasts
 * while it is up. Each public method returns its Tween, so callers can sequence or wait on the
 * transition. ShowFloor builds the localized dungeon and floor header and passes it to
 * DisplayMessage.
 */
using DG.Tweening;
using Lean.Localization;
using Pawnbarian.Core;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Pawnbarian.Presentation
{
    public class TransitionView : MonoBehaviour
    {
        [SerializeField] private CanvasGroup canvasGroup;
        [SerializeField] private TextMeshProUGUI message;

        public Tween DisplayMessage(string text, bool isGameStart)
        {
            message.gameObject.SetActive(true);
            message.text = text;
            if (isGameStart)
            {
                // At game start the screen is covered at once, so the first frame never shows the
                // board, and the fade-in has nothing left to do.
                canvasGroup.alpha = 1;
            }
            // The timing is 0.5 s fade in, 1.5 s hold and 0.5 s fade out, 2.5 s in all.
            return DOTween.Sequence()
                .Append(Show())
                .AppendInterval(1.5f)
                .Append(Hide());
        }

        /// <summary>
        /// This has no Hide step, so the overlay stays opaque and blocks input until a later
        /// DisplayMessage fades it out.
        /// </summary>
        public Tween ShowBlank(float delay = 0)
        {
            message.gameObject.SetActive(false);
            return Show(delay);
        }

        private Tween Show(float delay = 0)
        {
            // Raycasts are blocked as soon as the tween is built, before any delay, unlike Hide.
            canvasGroup.blocksRaycasts = true;
            return DOTween.Sequence()
                .AppendInterval(delay)
                .Append(canvasGroup.DOFade(1, .5f));
        }

        /// <summary>
        /// Raycasts are released when the fade starts, not when the tween is made, so input
        /// returns while the overlay is still fading.
        /// </summary>
        private Tween Hide()
        {
            return DOTween.Sequence()
                .AppendCallback(() => canvasGroup.blocksRaycasts = false)
                .Append(canvasGroup.DOFade(0, .5f));
        }

        public Tween ShowFloor(Dungeon dungeon, int floorIndex, bool isGameStart)
        {
            // The StringBuilder is shared through Strings and cleared first, so any text left in
            // it by other callers is dropped.
            var stringBuilder = Strings.StringBuilder;
            stringBuilder.Clear();
            stringBuilder.Append($"<size=61.8%>");

            stringBuilder.Append(LeanLocalization.GetTranslationText(dungeon.Id));
            stringBuilder.Append($"</size>");
            stringBuilder.AppendLine();

            // Floors past FloorCount are gauntlet floors, counted from 1. With 5 floors, index 2
            // reads floor 3 of 5 and index 5 reads gauntlet floor 1. Tokens are set before each
            // lookup, because the translation fills them in.
            if (floorIndex < dungeon.FloorCount)
            {
                LeanLocalization.SetToken("FLOOR", (floorIndex + 1).ToString());
                LeanLocalization.SetToken("FLOORS", dungeon.FloorCount.ToString());
                stringBuilder.Append(LeanLocalization.GetTranslationText("Main/FloorMessage"));
            }
            else
            {
                LeanLocalization.SetToken("FLOOR", (floorIndex - dungeon.FloorCount + 1).ToString());
                stringBuilder.Append(LeanLocalization.GetTranslationText("Main/FloorGauntletMessage"));
            }
            return DisplayMessage(stringBuilder.ToString(), isGameStart);
        }
    }
}
