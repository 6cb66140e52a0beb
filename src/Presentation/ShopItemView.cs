/*
 * Base view for a shop item shown on the board as a unit. It follows the item's affordability and
 * removal events, shows the gold cost in gold or red, and shrinks to nothing when damaged or
 * removed. Unbind removes the same three handlers before the base unbinding, mirroring Bind.
 */
using System;
using DG.Tweening;
using Goodies;
using Pawnbarian.Core;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Pawnbarian.Presentation
{
    public abstract class ShopItemView : UnitView
    {
        [SerializeField] private Sprite[] goldIcons;
        [SerializeField] private Image goldIcon;
        [SerializeField] protected TextMeshProUGUI goldCost;

        protected ShopItem shopItem;

        public void Bind(Views views, ShopItem shopItem)
        {
            this.shopItem = shopItem;
            base.Bind(views, shopItem);
            shopItem.BecameAffordable += OnBecameAffordable;
            shopItem.BecameUnaffordable += OnBecameUnaffordable;
            shopItem.GotRemoved += OnGotRemoved;
        }
        protected void Unbind(Views views, ShopItem shopItem)
        {
            shopItem.BecameAffordable -= OnBecameAffordable;
            shopItem.BecameUnaffordable -= OnBecameUnaffordable;
            shopItem.GotRemoved -= OnGotRemoved;
            base.Unbind(views, shopItem);
        }

        void OnBecameAffordable()
        {
            // Killing first keeps an earlier color tween from overwriting this one.
            goldCost.DOKill();
            goldCost.DOColor(Colors.Gold, 0.1f);
        }
        void OnBecameUnaffordable()
        {
            goldCost.DOKill();
            goldCost.DOColor(Colors.Red, 0.1f);
        }
        
        public virtual void Represent()
        {
            // Only gold costs are handled; any other CostUnit throws ArgumentOutOfRangeException.
            switch (shopItem.Unit)
            {
                case CostUnit.Gold:
                    goldCost.text = shopItem.Cost.ToString();
                    goldCost.color = shopItem.IsAffordable ? Colors.Gold : Colors.Red;
                    // Picks a random gold icon variant each time Represent runs.
                    goldIcon.sprite = goldIcons.RandomElement();
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        protected virtual void OnGotDamaged(Unit unit, Vector2Int direction)
        {
            transform.DOKill();
            transform.DOScale(0f, 0.3f).SetEase(Ease.InBack);
        }

        void OnGotRemoved()
        {
            // Removal reuses the damage shrink, passing no unit and a zero direction.
            OnGotDamaged(null, Vector2Int.zero);
        }
    }
}
