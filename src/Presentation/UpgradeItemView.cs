/*
 * Presents an upgrade item in the shop on the board. Bind stores the item and subscribes to its
 * damage event, and Represent draws its card and the sprite for its upgrade type. On damage it
 * runs the base reaction, then after two seconds hides, unbinds and returns itself to the board's
 * UpgradeItemViewPool for reuse. A nonzero hit direction also plays the upgrade sound.
 */
using System.Collections;
using System;
using DG.Tweening;
using FMODUnity;
using Goodies;
using Pawnbarian.Core;
using UnityEngine;
using UnityEngine.UI;

namespace Pawnbarian.Presentation
{
    public class UpgradeItemView : ShopItemView
    {
        Guid                   sfxUpgrade    = new Guid("f856c78a-59de-4d11-a8a6-94c932550fcc");
        
        UpgradeItem            upgradeItem;
        [SerializeField] SpriteByUpgradeType spriteByUpgrade;
        [SerializeField] CardView cardView;

        public void Bind(Views views, UpgradeItem upgradeItem)
        {
            // Kept for Represent and for the delayed cleanup, which passes it back to Unbind.
            this.upgradeItem = upgradeItem;
            
            base.Bind(views, upgradeItem);
            upgradeItem.GotDamaged += OnGotDamaged;
        }

        /// <summary>
        /// Reverses Bind; it is private and only DelayedCleanUp calls it.
        /// </summary>
        void Unbind(Views views, UpgradeItem upgradeItem)
        {
            upgradeItem.GotDamaged -= OnGotDamaged;

            base.Unbind(views, upgradeItem);
        }

        public override void Represent()
        {
            cardView.Card = upgradeItem.Card;
            cardView.Represent();

            image.sprite = spriteByUpgrade[upgradeItem.Upgrade];
            
            base.Represent();
        }

        protected override void OnGotDamaged(Unit unit, Vector2Int direction)
        {
            base.OnGotDamaged(unit, direction);
            // Cleanup is scheduled even for a zero direction; only the sound depends on the
            // direction.
            StartCoroutine(DelayedCleanUp());

            if (direction == Vector2Int.zero)   return;
            RuntimeManager.PlayOneShot(sfxUpgrade);
        }

        private IEnumerator DelayedCleanUp()
        {
            // After the wait the view is hidden, unbound and pushed back in that order, so a view
            // taken from the pool again carries no handler from its old item.
            yield return CachedWaits.WaitForSeconds(2f);
            gameObject.SetActive(false);
            Unbind(views, upgradeItem);
            boardView.UpgradeItemViewPool.Push(this);
        }
    }
}
