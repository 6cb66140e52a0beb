/*
 * Shows the run summary text. It refreshes the text with a fade whenever a floor or shopping phase
 * starts, and hides the whole object in tutorial dungeons.
 */
using DG.Tweening;
using Goodies;
using Pawnbarian.Core;
using TMPro;
using UnityEngine;

namespace Pawnbarian.Presentation
{
    public class RunInfo : MonoBehaviour
    {
        [SerializeField] private Game game;
        [SerializeField] private TextMeshProUGUI info;

        void Awake()
        {
            // Subscribed in Awake, so the serialized game must already be assigned when this
            // object wakes.
            this.game.StartingGame += OnStartingGame;
            this.game.StartingFloor += (_, __, ___) => UpdateText();
            this.game.StartingShopping += UpdateText;
        }

        private void UpdateText()
        {
            // Kills earlier fades first. The text changes at zero alpha, between a 1 s fade out
            // and a 1 s fade in.
            info.DOKill();
            DOTween.Sequence()
                .Append(info.DOFade(0f, 1f))
                .AppendCallback(() => info.text = game.ToRunString())
                .Append(info.DOFade(1f, 1f));
        }

        private void OnStartingGame()
        {
            gameObject.SetActive(!game.Dungeon.isTutorial);
        }
    }
}
