/*
 * One board square that holds at most one unit, counts how many times each enemy currently aims at
 * it, and carries a blight count. Each change fires an event. GetTooltip builds localized text
 * from the game state, the tile's damage and its unit.
 */
using Lean.Localization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

namespace Pawnbarian.Core
{
    public class Tile
    {
        private Game game;

        private Unit unit;
        /// <summary>
        /// Holds an attack count per enemy; an entry exists only while its count is above zero.
        /// </summary>
        private readonly Dictionary<Enemy, int> attackSources = new Dictionary<Enemy, int>();
        private int blights;
        private readonly Vector2Int position;

        private bool isTutorialLocked;

        public Tile(Game game, Vector2Int position)
        {
            this.game = game;
            this.position = position;
        }

        public Unit Unit { get { return unit; } private set { unit = value; } }
        public Dictionary<Enemy, int> AttackSources => attackSources;
        public int Blights { get { return blights; } private set { blights = value; } }
        /// <summary>
        /// For example, one enemy aiming twice, another once and 2 blights give Damage 5.
        /// </summary>
        public int Damage => AttackSources.Values.Sum() + Blights;
        public Vector2Int Position => position;
        public bool IsTutorialLocked { get { return isTutorialLocked; } set { isTutorialLocked = value; } }

        public event Action<Enemy> AttackSourceAdded;
        public event Action<Enemy> AttackSourceRemoved;

        public event Action<Unit> UnitEntered;
        public event Action<Unit> UnitExited;

        public event Action<bool> BlightAdded;
        public event Action BlightRemoved;

        public void AddAttack(Enemy enemy)
        {
            if (AttackSources.ContainsKey(enemy)) AttackSources[enemy] += 1;
            else AttackSources[enemy] = 1;

            AttackSourceAdded?.Invoke(enemy);
        }

        public void RemoveAttack(Enemy enemy)
        {
            // This expects a matching earlier AddAttack. The entry is dropped on reaching zero, so
            // AttackSources lists only active attackers.
            AttackSources[enemy] -= 1;
            if (AttackSources[enemy] == 0)
                AttackSources.Remove(enemy);

            AttackSourceRemoved?.Invoke(enemy);
        }

        public void GetEntered(Unit unit)
        {
            // Overwrites any current unit without raising UnitExited for it.
            Unit = unit;
            UnitEntered?.Invoke(unit);
        }

        public void GetExited(Unit unit)
        {
            // Only the current occupant can leave, so an exit call from a unit that was already
            // replaced is ignored.
            if (Unit != unit) return;

            Unit = null;
            UnitExited?.Invoke(unit);
        }

        public void AddBlight(bool emitExtra = true)
        {
            Blights += 1;
            BlightAdded?.Invoke(emitExtra);
        }

        public void RemoveBlight()
        {
            // Does nothing at zero, so blights never go negative and no event fires.
            if (Blights == 0) return;

            Blights -= 1;
            BlightRemoved?.Invoke();
        }

        /// <summary>
        /// Removes one blight at a time, so BlightRemoved fires once per blight.
        /// </summary>
        public void RemoveAllBlight()
        {
            while (Blights > 0) RemoveBlight();
        }

        public string GetTooltip()
        {
            // Clears the builder from Strings.StringBuilder before writing, so earlier content
            // doesn't carry into this tooltip.
            StringBuilder sb = Strings.StringBuilder;
            sb.Clear();

            // Damage text appears only while fighting or losing. While shopping, the text may
            // instead name the stairs or the portal.
            if (game.State == Game.GameState.Fighting || game.State == Game.GameState.Losing)
            {
                if (Damage == 0)
                {
                    sb.Append(LeanLocalization.GetTranslationText("TileInfo/NoDamage"));
                }
                else
                {
                    // DAMAGE and BLIGHT are global localization tokens, set just before the text
                    // that uses them is fetched.
                    LeanLocalization.SetToken("DAMAGE", Damage.ToString());
                    if (Blights > 0)
                    {
                        LeanLocalization.SetToken("BLIGHT", Blights.ToString());
                        sb.Append(LeanLocalization.GetTranslationText("TileInfo/DamageWithBlight"));
                    }
                    else
                    {
                        sb.Append(LeanLocalization.GetTranslationText("TileInfo/DamageWithoutBlight"));
                    }
                }

                sb.Append("<style=\"Spacer\">");
            }
            else if (game.State == Game.GameState.Shopping)
            {
                if (game.IsShop && this == game.Board.FloorExitTile)
                {
                    sb.AppendLine(LeanLocalization.GetTranslationText("TileInfo/Stairs"));
                }
                else if (game.IsVictoryFloor && this == game.Board.RunExitTile)
                {
                    sb.AppendLine(LeanLocalization.GetTranslationText("TileInfo/Portal"));
                }
            }

            // An occupant's tooltip text is appended in every game state.
            if (Unit != null)
            {
                sb.Append(Unit.TooltipText);
            }

            return sb.ToString();
        }
    }
}
