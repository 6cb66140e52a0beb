using Lean.Localization;
using UnityEngine;

namespace Pawnbarian.Core
{
    /// <summary>
    /// A shop item that gives one card one upgrade when the player buys it by attacking it.
    /// </summary>
    public class UpgradeItem : ShopItem
    {
        public UpgradeItem(Game game) : base(game)
        {
        }

        public Card Card { get; private set; }
        public Upgrade Upgrade { get; private set; }

        public void Initialize(int cost, CostUnit unit, Card card, Upgrade upgrade)
        {
            Initialize(cost, unit);
            Card = card;
            Upgrade = upgrade;
            isTooltipDirty = true;
        }

        public override void GetAttacked(Vector2Int direction, bool isDirectHit)
        {
            GetDamaged(direction);
        }

        /// <summary>
        /// The card gains the upgrade before the price is paid, then the item leaves the shop.
        /// </summary>
        public override void GetDamaged(Vector2Int direction)
        {
            Card.GainUpgrade(Upgrade);
            base.GetDamaged(direction);
            shopManager.RemoveUpgrade(this);
            game.Player.InvokeBoughtUpgrade();
        }

        protected override string BuildTooltip()
        {
            var builder = Strings.NestedStringBuilder;
            builder.Clear();
            AppendCostString(builder);
            builder.Append("<style=\"H2\">");
            builder.Append(LeanLocalization.GetTranslationText($"Upgrade/{Upgrade}"));
            builder.AppendLine("</style>");
            builder.Append(LeanLocalization.GetTranslationText($"Upgrade/{Upgrade}Description"));
            tooltipText = builder.ToString();
            isTooltipDirty = false;
            return tooltipText;
        }
    }
}
