using System;
using Lean.Localization;
using UnityEngine;

namespace Pawnbarian.Core
{
    /// <summary>
    /// A piece on the board: the player, an enemy or a shop item. It knows its tile and raises the
    /// events the views follow.
    /// </summary>
    public abstract class Unit
    {
        protected Game game;
        protected string tooltipText;
        protected bool isTooltipDirty = true;

        protected Unit(Game game)
        {
            this.game = game;
        }

        public abstract string Id { get; }
        /// <summary>
        /// Null before the first placement. It still holds the old tile after Tile.GetExited.
        /// </summary>
        public Tile Tile { get; private set; }
        /// <summary>
        /// Units can be hit unless an immunity or an unaffordable price says otherwise.
        /// </summary>
        public bool IsVulnerable { get; protected set; } = true;

        public string DisplayName => LeanLocalization.GetTranslationText(Id);
        public string FlavorText => LeanLocalization.GetTranslationText(Id + "Flavor");
        public string RulesText => LeanLocalization.GetTranslationText(Id + "Rules");
        public string TooltipText => isTooltipDirty ? BuildTooltip() : tooltipText;

        public event Action<Unit, Vector2Int> GotDamaged;
        public event Action<Tile> Placed;
        public event Action<Tile> Moved;
        public event Action ChangedPosition;

        protected abstract string BuildTooltip();

        public abstract void GetAttacked(Vector2Int direction, bool isDirectHit);

        public virtual void GetDamaged(Vector2Int direction)
        {
            GotDamaged?.Invoke(this, direction);
        }

        public void Place(Tile tile)
        {
            Tile = tile;
            tile.GetEntered(this);
            Placed?.Invoke(tile);
        }

        public virtual void Move(Tile tile)
        {
            Tile?.GetExited(this);
            Tile = tile;
            tile.GetEntered(this);
            Moved?.Invoke(tile);
            ChangedPosition?.Invoke();
        }
    }
}
