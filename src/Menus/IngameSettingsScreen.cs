/*
 * Opens the shared settings screen during play. Show also shows settingsScreen and limits input to
 * ExitScreen, and OnBackingOut, wired in Start to settingsScreen.BackingOut, hides this screen and
 * re-enables all input.
 */
using UnityEngine;

namespace Pawnbarian.Menus
{
    public class IngameSettingsScreen : MenuScreen
    {
        [SerializeField] Game game;
        [SerializeField] MenuScreen settingsScreen;

        protected override void Start()
        {
            settingsScreen.BackingOut += OnBackingOut;
            base.Start();
        }

        public override void Show(bool isInstant = false)
        {
            base.Show(isInstant);
            settingsScreen.Show(isInstant);
            game.inputActions.Disable();
            game.inputActions.Main.ExitScreen.Enable();
        }

        void OnBackingOut()
        {
            Hide();
            game.inputActions.Enable();
        }
    }
}
