/*
 * Draws one card as a row in a deck or discard list and keeps the row in sync through the card's
 * events. Bind stores the tooltip view and card, subscribes according to the mode, then draws the
 * sprite and upgrade icons. Entries grow in and shrink out along the x axis. Each frame of that
 * tween marks the parent layout for rebuild, so neighbouring rows reflow. Hovering highlights the
 * row and shows the card's tooltip.
 */
using DG.Tweening;
using Pawnbarian.Core;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Pawnbarian.Presentation
{
    public class ListCardView : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public CardListView CardListView { get; set; }
        [SerializeField] private Image piece;
        [SerializeField] private Image highlight;
        [SerializeField] private ImageByUpgradeType iconByUpgrade;
        [SerializeField] private RectTransform upgradesLayout;
        private Card card;
        private TooltipView tooltipView;

        public void BindAsDeck(Views views, Card card)
        {
            // In the deck list, an entry appears on reshuffle and disappears when the card is
            // drawn. Its highlight follows the card's own Hovered and Unhovered events.
            card.Reshuffled += Show;
            card.Drawn += Hide;
            card.Promoted += OnPromoted;
            card.Demoted += OnDemoted;
            card.GainedUpgrade += OnGainedUpgrade;
            card.LostUpgrade += OnLostUpgrade;
            card.Hovered += OnHovered;
            card.Unhovered += OnUnhovered;
            // Gaining an upgrade also drops the highlight.
            card.GainedUpgrade += _ => OnUnhovered();
        }

        public void BindAsDiscard(Views views, Card card)
        {
            card.Discarded += Show;
            card.Reshuffled += Hide;
            card.Promoted += OnPromoted;
            card.Demoted += OnDemoted;
            card.GainedUpgrade += OnGainedUpgrade;
            card.LostUpgrade += OnLostUpgrade;

            // Discard entries start inactive and collapsed to zero width, so the first Show grows
            // them from nothing.
            gameObject.SetActive(false);
            transform.localScale = new Vector3(0, 1, 1);
        }

        public void Bind(Views views, Card card, CardListView.ListMode mode)
        {
            tooltipView = views.tooltipView;
            this.card = card;

            // Any other mode subscribes to nothing, and the entry is drawn once by Represent.
            switch (mode)
            {
                case CardListView.ListMode.Decklist:
                    BindAsDeck(views, card);
                    break;
                case CardListView.ListMode.Discard:
                    BindAsDiscard(views, card);
                    break;
            }

            Represent();
        }

        public void Represent()
        {
            SetSprite();
            
            foreach ((var upgrade, Image icon) in iconByUpgrade)
                icon.gameObject.SetActive(card.HasUpgrade(upgrade));
        }

        private void SetSprite()
        {
            piece.sprite = card?.piece.smallSprite;
            // Shogi pieces turn red when they have a demotesTo piece and white otherwise. Other
            // game types keep their colour.
            if (card?.piece.gameType == GameType.Shogi)
                piece.color = card.piece.demotesTo == null ? Colors.White : Colors.Red;
        }

        private void Show()
        {
            OnUnhovered();
            // A pending shrink from Hide is killed, so its OnComplete cannot deactivate the entry.
            transform.DOKill();
            gameObject.SetActive(true);
            transform.DOScaleX(1, 0.5f).OnUpdate(() => LayoutRebuilder.MarkLayoutForRebuild(CardListView.cardsParentTransform));
        }

        private void Hide()
        {
            OnUnhovered();
            // The object is deactivated only after shrinking, unless a Show kills the shrink first.
            transform.DOScaleX(0, 0.5f).OnUpdate(() => LayoutRebuilder.MarkLayoutForRebuild(CardListView.cardsParentTransform)).OnComplete(() => gameObject.SetActive(false));
        }

        private void OnPromoted()
        {
            Represent();
        }

        private void OnDemoted()
        {
            Represent();
        }

        private void OnGainedUpgrade(Upgrade upgrade)
        {
            // Squashes the upgrade row to zero width, turns the icon on while it is flat, then
            // springs back with an OutBack overshoot, 0.4 s in total. The upgrade must have an
            // entry in iconByUpgrade.
            DOTween.Sequence().Append(upgradesLayout.DOScaleX(0, 0.2f)).AppendCallback(() => iconByUpgrade[upgrade].gameObject.SetActive(true))
                .Append(upgradesLayout.DOScaleX(1, 0.2f).SetEase(Ease.OutBack));
        }

        private void OnLostUpgrade(Upgrade upgrade)
        {
            // Same squash as a gained upgrade, but with InBack on the way down, and the icon is
            // turned off at the midpoint.
            DOTween.Sequence().Append(upgradesLayout.DOScaleX(0, 0.2f).SetEase(Ease.InBack)).AppendCallback(() => iconByUpgrade[upgrade].gameObject.SetActive(false))
                .Append(upgradesLayout.DOScaleX(1, 0.2f));
        }

        private void OnHovered()
        {
            highlight.DOKill();
            highlight.DOFade(1, 0.1f);
        }

        public void OnUnhovered()
        {
            highlight.DOKill();
            highlight.DOFade(0, 0.1f);
        }
        
        public void OnPointerEnter(PointerEventData eventData)
        {
            // Relies on Bind having set both tooltipView and card.
            tooltipView.Show(card.TooltipText);
            OnHovered();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            tooltipView.Hide();
            OnUnhovered();
        }
    }
}
