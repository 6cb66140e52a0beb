using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Pawnbarian.Core
{
    /// <summary>
    /// One card of a deck: a piece and the upgrades bought for it. Decklists hold the asset's
    /// cards, and each run plays copies of them.
    /// </summary>
    [Serializable]
    public class Card
    {
        public Piece piece;
        [SerializeField] private List<Upgrade> upgrades = new List<Upgrade>();

        public Card() { }

        public Card(Card card)
        {
            piece = card.piece;
            upgrades = new List<Upgrade>(card.upgrades);
        }

        public IReadOnlyList<Upgrade> Upgrades => upgrades;
        public int UpgradeCount => upgrades.Count;
        public string InlineRepresentation { get; private set; }

        public event Action Drawn;
        public event Action Discarded;
        public event Action Promoted;
        public event Action Demoted;
        public event Action Reshuffled;
        public event Action Hovered;
        public event Action Unhovered;
        public event Action<Upgrade> GainedUpgrade;
        public event Action<Upgrade> LostUpgrade;

        public bool HasUpgrade(Upgrade upgrade) => upgrades.Contains(upgrade);

        /// <summary>
        /// Gaining an upgrade the card already has does nothing, and neither does losing one it
        /// lacks, so a repeated gift never stacks.
        /// </summary>
        public void GainUpgrade(Upgrade upgrade)
        {
            if (HasUpgrade(upgrade)) return;
            upgrades.Add(upgrade);
            GainedUpgrade?.Invoke(upgrade);
        }

        public void LoseUpgrade(Upgrade upgrade)
        {
            if (!upgrades.Remove(upgrade)) return;
            LostUpgrade?.Invoke(upgrade);
        }

        public void LoseAllUpgrades()
        {
            for (int i = upgrades.Count - 1; i >= 0; i--)
            {
                LoseUpgrade(upgrades[i]);
            }
        }

        public void Promote()
        {
            if (piece.promotesTo == null) return;
            piece = piece.promotesTo;
            Promoted?.Invoke();
        }

        /// <summary>
        /// Only a promoted piece, one that names the piece it demotes to, goes back.
        /// </summary>
        public void TryDemote()
        {
            if (piece.demotesTo == null) return;
            piece = piece.demotesTo;
            Demoted?.Invoke();
        }

        public void InvokeDrawn() => Drawn?.Invoke();
        public void InvokeDiscarded() => Discarded?.Invoke();
        public void InvokeReshuffled() => Reshuffled?.Invoke();
        public void InvokeHovered() => Hovered?.Invoke();
        public void InvokeUnhovered() => Unhovered?.Invoke();

        /// <summary>
        /// The piece's name and description, then one line per upgrade.
        /// </summary>
        public string TooltipText
        {
            get
            {
                StringBuilder builder = Strings.NestedStringBuilder;
                builder.Clear();
                builder.Append("<style=\"H1\">");
                builder.Append(piece.DisplayName);
                builder.AppendLine("</style>");
                builder.Append(piece.Description);
                foreach (Upgrade upgrade in upgrades)
                {
                    builder.Append("<style=\"Spacer\">");
                    builder.Append(Strings.InlineIconByUpgrade[upgrade]);
                    builder.Append(Strings.SpaceIfApplicable);
                    builder.Append($"Upgrade/{upgrade}".Localized());
                    builder.Append(Strings.AppropriateDash);
                    builder.Append($"Upgrade/{upgrade}Description".Localized());
                }
                return builder.ToString();
            }
        }

        /// <summary>
        /// Uses the nested builder, since the deck string that asks for it holds the outer one.
        /// </summary>
        public void BuildInlineRepresentationString()
        {
            StringBuilder builder = Strings.NestedStringBuilder;
            builder.Clear();
            builder.Append(piece.InlineSprite);
            foreach (Upgrade upgrade in upgrades)
            {
                builder.Append(Strings.InlineIconByUpgrade[upgrade]);
            }
            builder.Append(Strings.SpaceIfApplicable);
            InlineRepresentation = builder.ToString();
        }
    }
}
