namespace Pawnbarian
{
    using System;
    using System.Linq;
    using Pawnbarian.Core;

    /// <summary>
    /// The tutorial dungeon's steps, in order. The run's own events move it from one step to the
    /// next; a step that waits for its button locks the run until the button clears
    /// Game.IsTutorialLocked.
    /// </summary>
    public class Tutorial
    {
        private readonly Game game;
        private int step = -1;

        /// <summary>
        /// Each step's translation key and whether it waits for the button.
        /// </summary>
        private static readonly (string key, bool waitsForButton)[] steps =
        {
            ("Tutorial/Welcome", true),
            ("Tutorial/PlayCard", false),
            ("Tutorial/EnemyTurn", true),
            ("Tutorial/WinFloor", false),
            ("Tutorial/Shop", true),
            ("Tutorial/Stairs", false),
            ("Tutorial/LastFloor", true),
            ("Tutorial/Victory", true),
        };

        public event Action<string, bool> TutorialProgressed;

        public Tutorial(Game game)
        {
            this.game = game;
            game.StartedFloor += () => Progress(game.FloorIndex == 0 ? 0 : 6);
            game.Player.StartedAcceptingInput += () => Progress(1);
            game.Player.EndedFightingTurn += () => Progress(2);
            game.WonFloor += () => Progress(3);
            game.StartingShopping += () => Progress(game.IsShop ? 4 : 7);
            game.Player.BoughtUpgrade += () => Progress(5);
        }

        /// <summary>
        /// Only a later step is shown, so an event that comes again, such as each new turn, never
        /// moves the tutorial back.
        /// </summary>
        private void Progress(int nextStep)
        {
            if (nextStep <= step) return;
            step = nextStep;
            var (key, waitsForButton) = steps[step];
            if (waitsForButton)
            {
                game.IsTutorialLocked = true;
            }
            // While the player plays the first card, squares under attack are forbidden.
            foreach (var tile in game.Board.Tiles)
            {
                tile.IsTutorialLocked = step == 1 && tile.Damage > 0;
            }
            TutorialProgressed?.Invoke(key.Localized(), waitsForButton);
        }
    }
}
