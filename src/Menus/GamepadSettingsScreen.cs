/*
 * Shows and toggles the gamepad-hints setting. Start displays the stored value, and NextHints
 * flips the setting and refreshes the localized Yes/No label.
 */
using Goodies;
using Lean.Localization;
using TMPro;
using UnityEngine;

namespace Pawnbarian.Menus
{
    public class GamepadSettingsScreen : MenuScreen
    {
        [SerializeField] Game game;
        [SerializeField] TextMeshProUGUI hintsLabel;

        protected override void Start()
        {
            UpdateHintsLabel(game.Settings.ShowGamepadHints);
            base.Start();
        }

        public void NextHints()
        {
            game.Settings.ShowGamepadHints = !game.Settings.ShowGamepadHints;
            UpdateHintsLabel(game.Settings.ShowGamepadHints);
        }

        void UpdateHintsLabel(bool showHints)
        {
            hintsLabel.text = showHints ? "Settings/Yes".Localized() : "Settings/No".Localized();
        }
    }
}
