/*
 * Base for shop goods that sit on a board tile as units and are bought by being damaged. The cost
 * is paid in gold or lives, and the unit's vulnerability flag doubles as affordability. Initialize
 * must run before EvaluateAffordability so that cost and unit are set. Buying or removing an item
 * detaches it from its tile and from the player's gold events.
 */
using Lean.Localization;
using System;
using System.Text;
using UnityEngine;

namespace Pawnbarian.Core
{
    public abstract class ShopItem : Unit
    {
        protected ShopManager shopManager;
        private readonly string id;

        private int cost;
        private CostUnit costUnit;

        public ShopItem(Game game) : base(game)
        {
            // Affordability is re-checked whenever the player's gold changes in either direction,
            // until the item is bought or removed.
            game.Player.GainedGold += EvaluateAffordability;
            game.Player.LostGold += EvaluateAffordability;
        }

        public override string Id => id;
        public int Cost { get { return cost; } private set { cost = value; } }
        public CostUnit Unit { get { return costUnit; } private set { costUnit = value; } }

        public event Action BecameAffordable;
        public event Action BecameUnaffordable;
        public event Action GotRemoved;
        /// <summary>
        /// This is the same flag as IsVulnerable, so changing one changes the other.
        /// </summary>
        public bool IsAffordable => IsVulnerable;

        public void Initialize(int cost, CostUnit unit)
        {
            shopManager = game.ShopManager;
            Cost = cost;
            Unit = unit;
        }

        public void EvaluateAffordability()
        {
            switch (Unit)
            {
                case CostUnit.Gold:
                    SetAffordability(Cost <= game.Player.Gold); break;
                case CostUnit.Life:
                    // Lives use strict less-than: with 3 lives a cost of 3 is unaffordable and a
                    // cost of 2 is affordable, while gold allows a cost equal to the whole
                    // balance.
                    SetAffordability(Cost < game.Player.Lives);  break;
            }
        }

        private void SetAffordability(bool isAffordable)
        {
            // Events fire only on a real change, so gold updates that keep the same state raise
            // nothing.
            if (isAffordable == IsAffordable)
                return;

            IsVulnerable = isAffordable;

            // Shop items can get damaged only if they are affordable
            if (isAffordable)
            {
                BecameAffordable?.Invoke();
            }
            else
            {
                BecameUnaffordable?.Invoke();
            }
        }

        public override void GetDamaged(Vector2Int direction)
        {
            switch (Unit)
            {
                case CostUnit.Gold:
                    game.Player.LoseGold(Cost); break;
                case CostUnit.Life:
                    // A life cost is paid as one player hit per point, each hit in the direction
                    // of the purchase.
                    for (int i = 0; i < Cost; ++i) game.Player.GetDamaged(direction);
                    break;
            }

            // The item leaves its tile and drops its gold subscriptions before the base damage
            // runs, so a bought item no longer reacts to later gold changes.
            Tile.GetExited(this);
            game.Player.GainedGold -= EvaluateAffordability;
            game.Player.LostGold -= EvaluateAffordability;
            base.GetDamaged(direction);
        }

        public void Remove()
        {
            // Charges nothing; it only detaches and signals GotRemoved.
            Tile.GetExited(this);
            game.Player.GainedGold -= EvaluateAffordability;
            game.Player.LostGold -= EvaluateAffordability;
            GotRemoved?.Invoke();
        }

        protected void AppendCostString(StringBuilder sb)
        {
            LeanLocalization.SetToken("COST", Cost.ToString());

            switch (Unit)
            {
                case CostUnit.Gold:
                    sb.Append(LeanLocalization.GetTranslationText("Shop/BuyingInstructionGold")); 
                    break;
                case CostUnit.Life:
                    break;
            }

            sb.Append("<style=\"Spacer\">");
        }
    }
}
