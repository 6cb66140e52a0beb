/*
 * Defines the game's controls as standalone Unity Input System actions, each built from a name and
 * one binding path, all held in one MainActions object reached through Main. Enable and Disable
 * switch the actions by walking Main.All, so an action reacts to input only after Enable has run
 * and only if All lists it.
 */
namespace Pawnbarian
{
    using System.Collections.Generic;
    using UnityEngine.InputSystem;

    /// <summary>
    /// The game's input actions: one map, Main, each action with one default keyboard binding.
    /// </summary>
    public class InputActions
    {
        public class MainActions
        {
            /// <summary>
            /// ExitScreen and OpenMenu share the Escape path, and Enable turns both on, so one
            /// Escape press triggers each of them.
            /// </summary>
            public readonly InputAction ExitScreen = new InputAction("ExitScreen", "<Keyboard>/escape");
            public readonly InputAction OpenMenu = new InputAction("OpenMenu", "<Keyboard>/escape");
            public readonly InputAction EndTurn = new InputAction("EndTurn", "<Keyboard>/space");
            public readonly InputAction HeroAction = new InputAction("HeroAction", "<Keyboard>/q");
            public readonly InputAction SelectEndTurn = new InputAction("SelectEndTurn", "<Keyboard>/e");
            public readonly InputAction SelectHeroAction = new InputAction("SelectHeroAction", "<Keyboard>/r");
            public readonly InputAction DeselectEverything = new InputAction("DeselectEverything", "<Keyboard>/backspace");
            public readonly InputAction Move = new InputAction("Move", "<Keyboard>/arrows");
            public readonly InputAction SelectNextCard = new InputAction("SelectNextCard", "<Keyboard>/tab");
            public readonly InputAction SelectPreviousCard = new InputAction("SelectPreviousCard", "<Keyboard>/backquote");
            public readonly InputAction SelectNextOrPreviousCard = new InputAction("SelectNextOrPreviousCard", "<Mouse>/scroll");
            public readonly InputAction SelectCard1 = new InputAction("SelectCard1", "<Keyboard>/1");
            public readonly InputAction SelectCard2 = new InputAction("SelectCard2", "<Keyboard>/2");
            public readonly InputAction SelectCard3 = new InputAction("SelectCard3", "<Keyboard>/3");

            /// <summary>
            /// All builds a new array on each read, and Enable and Disable use only this list, so
            /// an action added as a field but left out of it is never enabled.
            /// </summary>
            public IEnumerable<InputAction> All => new[] { ExitScreen, OpenMenu, EndTurn, HeroAction, SelectEndTurn, SelectHeroAction, DeselectEverything, Move, SelectNextCard, SelectPreviousCard, SelectNextOrPreviousCard, SelectCard1, SelectCard2, SelectCard3 };
            /// <summary>
            /// The actions the key binders offer to change.
            /// </summary>
            public IEnumerable<InputAction> Rebindable => new[] { EndTurn, HeroAction, SelectCard1, SelectCard2, SelectCard3 };
        }

        /// <summary>
        /// Created once with the object and never replaced, so every caller shares the same action
        /// instances.
        /// </summary>
        public MainActions Main { get; } = new MainActions();

        public void Enable()
        {
            // Each action is enabled on its own, since these actions belong to no map that could
            // be enabled as a whole.
            foreach (var action in Main.All) action.Enable();
        }

        public void Disable()
        {
            foreach (var action in Main.All) action.Disable();
        }
    }
}
