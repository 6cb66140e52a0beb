/*
 * Shop item that, when hit, raises the player's maximum life, then removes itself from the shop
 * and raises the price of the next life item.
 */
using Lean.Localization;
using UnityEngine;

namespace Pawnbarian.Core
{
    public class LifeItem : ShopItem
    {
        public LifeItem(Game game) : base(game)
        {
        }

        /// <summary>
        /// Any attack, direct or not, is handled as damage, which is what buys the item.
        /// </summary>
        public override void GetAttacked(Vector2Int direction, bool isDirectHit)
        {
            GetDamaged(direction);
        }

        protected override string BuildTooltip()
        {
            // The shared builder is cleared first because it may still hold other text; the result
            // is cached and marked clean.
            var builder = Strings.NestedStringBuilder;
            builder.Clear();
            AppendCostString(builder);
            builder.Append("<style=\"H2\">");
            builder.Append(LeanLocalization.GetTranslationText("Upgrade/Life"));
            builder.AppendLine("</style>");
            builder.Append(LeanLocalization.GetTranslationText("Upgrade/LifeDescription"));
            tooltipText = builder.ToString();
            isTooltipDirty = false;
            return tooltipText;
        }

        public override void GetDamaged(Vector2Int direction)
        {
            // Max life is granted before the base damage handling, then the shop drops this item
            // and increases the life cost.
            game.Player.GainMaxLife();
            base.GetDamaged(direction);
            shopManager.RemoveLife(this);
            shopManager.IncreaseLifeCost();
        }
    }
}
