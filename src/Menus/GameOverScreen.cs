/*
 * Fills in and reveals the game-over panel when the game raises LostGame, which Start subscribes
 * to. OnLostGame shows the screen, sets character, chain, dungeon and floor text, swaps in the
 * dead helmet and eye sprites, and schedules staggered fades. While the screen is shown, every
 * input action except ExitScreen is disabled, and Hide re-enables them all.
 */
using System.Collections.Generic;
using DG.Tweening;
using Goodies;
using Pawnbarian.Presentation;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Pawnbarian.Menus
{
    public class GameOverScreen : MenuScreen
    {
        [SerializeField] Game game;
        [SerializeField] List<TextMeshProUGUI> labels;
        [SerializeField] TextMeshProUGUI title;
        [SerializeField] TextMeshProUGUI character;
        [SerializeField] TextMeshProUGUI chain;
        [SerializeField] TextMeshProUGUI dungeon;
        [SerializeField] TextMeshProUGUI floor;
        [SerializeField] Image helmet;
        [SerializeField] Image eyes;
        [SerializeField] GameObject boardBackButton;

        float baseDelay = 0.5f;

        public GameObject BoardBackButton => boardBackButton;

        protected void Awake()
        {
            // Labels start invisible so nothing shows before the first loss triggers their
            // fade-in.
            foreach (var label in labels)
            {
                label.alpha = 0;
            }
        }

        protected override void Start()
        {
            game.LostGame += OnLostGame;
            base.Start();
        }

        public override void Show(bool isInstant = false)
        {
            base.Show(isInstant);
            // Disabling everything and then re-enabling ExitScreen alone lets the player leave the
            // screen but not act in the game.
            game.inputActions.Disable();
            game.inputActions.Main.ExitScreen.Enable();
        }

        public override void Hide(bool isInstant = false)
        {
            game.inputActions.Enable();
            base.Hide(isInstant);
        }

        void OnLostGame()
        {
            // The back button grows from zero to full size over one second.
            boardBackButton.transform.localScale = 0 * Vector3.one;
            boardBackButton.transform.DOScale(1, 1f);
            boardBackButton.SetActive(true);
            Show();

            character.text = game.Player.DisplayName;
            helmet.sprite = game.Player.Type.deadSprite;
            eyes.sprite = game.Player.Type.deadEyesSprite;
            // The eyes show again, stay visible for 3 seconds, then fade out over 3 seconds.
            eyes.SetAlpha(1);
            DOTween.Sequence().AppendInterval(3).Append(eyes.DOFade(0, 3));

            chain.text = $"Chain/{game.ChainLevel}".Localized();
            Lean.Localization.LeanLocalization.SetToken("FLOOR", (game.FloorIndex + 1).ToString());
            Lean.Localization.LeanLocalization.SetToken("FLOORS", game.Dungeon.FloorCount.ToString());
            // FloorIndex is zero-based, so an index below FloorCount means the player died inside
            // the dungeon; anything else counts as the gauntlet beyond it.
            if (game.FloorIndex < game.Dungeon.FloorCount)
            {
                title.color = Colors.Red;
                title.text = "Main/GameOver".Localized();
                Lean.Localization.LeanLocalization.SetToken("FLOOR", (game.FloorIndex + 1).ToString());
                Lean.Localization.LeanLocalization.SetToken("FLOORS", game.Dungeon.FloorCount.ToString());
                floor.text = "Main/FloorMessage".Localized();
            }
            else
            {
                title.color = Colors.Gold;
                title.text = "Main/GameOverGauntlet".Localized();
                // Worked example: with FloorCount 5 and FloorIndex 6, the gauntlet floor is 6 - 5
                // + 1 = 2. The local shadows the field, hence this.floor below.
                var floor = game.FloorIndex - game.Dungeon.FloorCount + 1;
                Lean.Localization.LeanLocalization.SetToken("FLOOR", floor.ToString());
                this.floor.text = "Main/FloorGauntletMessage".Localized();
            }
            dungeon.text = game.Dungeon.Id.Localized();

            for (var i = 0; i < labels.Count; i++)
            {
                var label = labels[i];
                // Labels appear staggered from hidden: the first after 0.5 s, each next one 0.5 s
                // later, each fading in over 1 s.
                label.alpha = 0;
                DOTween.Sequence().AppendInterval(baseDelay + i * 0.5f).Append(label.DOFade(1, 1));
            }
        }
    }
}
