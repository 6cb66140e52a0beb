/*
 * Trait that acts when triggered, given the game, its enemy and a direction.
 */
using UnityEngine;

namespace Pawnbarian.Core
{
    public abstract class TriggerTrait : Trait
    {
         abstract public void Trigger(Game game, Enemy self, Vector2Int direction);
    }
}
