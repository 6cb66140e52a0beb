/*
 * Continuous trait whose active state follows whether the player triggered a cantrip this turn. It
 * is rechecked whenever it triggers and at the end of each player fighting turn, through a handler
 * kept on the enemy.
 */
using System;
using UnityEngine;

namespace Pawnbarian.Core
{
    public class OnCantripImmune : TriggerTrait, IContinuousTrait
    {
        /// <summary>
        /// Starts inactive until the first evaluation turns it on.
        /// </summary>
        public override bool IsInitiallyActive => false;

        public override void Trigger(Game game, Enemy self, Vector2Int direction)
        {
            Evaluate(game, self);
        }

        public void Evaluate(Game game, Enemy self)
        {
            self.SetTraitActive(this, game.Player.TriggeredCantripThisTurn);
        }

        public override void RegisterExtraTriggers(Game game, Enemy self)
        {
            Action evaluateAction = () => Evaluate(game, self);
            game.Player.EndedFightingTurn += evaluateAction;
            // The delegate is stored under this trait so unregistering removes the very same
            // instance from the event.
            self.ExtraTriggerRegistrar[this] = evaluateAction;
        }

        public override void UnregisterExtraTriggers(Game game, Enemy self)
        {
            var evaluateAction = self.ExtraTriggerRegistrar[this] as Action;
            game.Player.EndedFightingTurn -= evaluateAction;
            self.ExtraTriggerRegistrar.Remove(this);
        }
    }
}
