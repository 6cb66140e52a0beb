/*
 * Trigger trait that answers a hit by stepping one tile along the hit's direction, or by taking
 * the damage when that tile is off the board or occupied.
 */
using UnityEngine;

namespace Pawnbarian.Core
{
    public class Nimble : TriggerTrait
    {
        public override void Trigger(Game game, Enemy self, Vector2Int direction)
        {
            var absoluteX = Mathf.Abs(direction.x);
            var absoluteY = Mathf.Abs(direction.y);

            // Each axis is clamped to a single step while keeping its sign, e.g. (3, -2) becomes
            // (1, -1) and (0, 2) becomes (0, 1).
            var x = (int)Mathf.Sign(direction.x) * (Mathf.Clamp(absoluteX, 0, 1));
            var y = (int)Mathf.Sign(direction.y) * (Mathf.Clamp(absoluteY, 0, 1));
            direction = new Vector2Int(x, y);
            var nextPosition = self.Tile.Position + direction;

            // The damage is passed the clamped direction, not the one that came in.
            if (!game.Board.IsInbounds(nextPosition) || game.Board[nextPosition].Unit != null)
                self.GetDamaged(direction);
            else
                self.Move(game.Board[nextPosition]);
        }

        public override void RegisterExtraTriggers(Game game, Enemy self)
        {
            
        }

        public override void UnregisterExtraTriggers(Game game, Enemy self)
        {
            
        }
    }
}
