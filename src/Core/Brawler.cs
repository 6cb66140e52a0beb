/*
 * Turns the trait on only while the player stands directly above, below, left or right of the
 * enemy. It rechecks whenever the enemy or the player moves or a floor starts.
 */
using System;
using System.Linq;
using UnityEngine;

namespace Pawnbarian.Core
{
    public class Brawler : Trait, IContinuousTrait
	{
        public void Evaluate(Game game, Enemy self)
        {
            bool active = Board.Orthogonals
            .Select(neighbor => self.Tile.Position + neighbor)
            .Where(position => game.Board.IsInbounds(position))
            .Select(position => game.Board[position])
            .Any(tile => tile.Unit is Player);

            self.SetTraitActive(this, active);
        }
        public override void RegisterExtraTriggers(Game game, Enemy self)
        {
            Action evaluate = () => Evaluate(game, self);

            self.ChangedPosition += evaluate;
            game.Player.ChangedPosition += evaluate;
            game.StartedFloor += evaluate;

            // The delegate is stored so that unregistering removes exactly the instance that was
            // added; a new lambda would not match it.
            self.ExtraTriggerRegistrar[this] = evaluate;
        }

        public override void UnregisterExtraTriggers(Game game, Enemy self)
        {
            Action evaluate = self.ExtraTriggerRegistrar[this] as Action;

            self.ChangedPosition -= evaluate;
            game.Player.ChangedPosition -= evaluate;
            game.StartedFloor -= evaluate;

            self.ExtraTriggerRegistrar.Remove(this);
        }
    }
}
