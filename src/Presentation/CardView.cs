/*
 * Drives one hand card's on-screen card by listening to its bound Card's events. It animates
 * draws, discards, promotions, demotions and upgrade changes, and shows the card's moves on the
 * board. Bind must run before the card is drawn, because OnDrawn only fires through the
 * subscriptions Bind makes. HandView's CardViewBeingPreviewed and CardViewBeingShown are shared by
 * every CardView, so hover and click check them to keep at most one selected card's tiles on the
 * board. A discard disables the component, which unsubscribes through OnDisable, then hands the
 * view back to Pool.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using DG.Tweening;
using UnityEngine.UI;
using System.Collections.Generic;
using System;
using System.Linq;
using Pawnbarian.Core;
using Goodies;

namespace Pawnbarian.Presentation {
  public class CardView : MonoBehaviour, IPointerEnterHandler, IPointerClickHandler, IPointerExitHandler {

    [SerializeField] Image outline;
    [SerializeField] Image background;
    [SerializeField] Image piece;
    [SerializeField] ImageByUpgradeType iconByUpgrade;
    [SerializeField] RectTransform upgradesLayout;

    Player player;
    /// <summary>
    /// Tiles currently highlighted for this card; null means none, which lets HideTiles skip the
    /// board.
    /// </summary>
    List<List<TileView>> shownTileViews;
    TooltipView tooltipView;

    public HandView HandView { get; set; }
    public BoardView BoardView { get; set; }
    public CardViewPool Pool { get; set; }
    public Card Card { get; set; }

    /// <summary>
    /// FMOD event GUIDs passed to PlayOneShot.
    /// </summary>
    Guid sfxDraw = new Guid("{cf325315-28b7-42a5-9448-7a21faf4fe66}");
    Guid sfxPromotion = new Guid("{d85701eb-454d-46dd-930a-805e467054b0}");

    /// <summary>
    /// Restores a pooled view for reuse; OnDrawn then overrides the X scale to 0 so it can grow in.
    /// </summary>
    void Reset() {
      shownTileViews = null;
      gameObject.SetActive(true);
      transform.DOKill();
      transform.localScale = Vector3.one;
    }

    public void OnPointerClick(PointerEventData eventData) {
      // A null eventData makes the conditional yield null, which is not Left, so it is ignored
      // too.
      if (eventData?.button != PointerEventData.InputButton.Left) { return; }
      Select();
    }

    public void ShowTooltip() => tooltipView.Show(Card.TooltipText);

    /// <summary>
    /// The tooltip always shows, but hover only previews moves while no card is selected, so it
    /// never replaces a selection's tiles.
    /// </summary>
    public void OnPointerEnter(PointerEventData eventData) {
      ShowTooltip();
      if (HandView.CardViewBeingShown != null) { return; }
      Preview();
    }

    public void OnPointerExit(PointerEventData eventData) {
      tooltipView.Hide();
      if (HandView.CardViewBeingShown != null) { return; }
      HandView.CardViewBeingPreviewed = null; 
      HideCard();
      HideTiles();
    }

    /// <summary>
    /// Acts as a toggle: clicking the selected card deselects it, and clicking any other card moves
    /// the selection to it. Any other card's preview is cleared first so its tiles don't stay
    /// highlighted.
    /// </summary>
    public void Select() {
      if (!player.IsAcceptingInput) { return; }

      if (HandView.CardViewBeingPreviewed != null && HandView.CardViewBeingPreviewed != this) {
        HandView.CardViewBeingPreviewed.HideCard();
        HandView.CardViewBeingPreviewed.HideTiles();
      }

      if (HandView.CardViewBeingShown != null) {
        HandView.CardViewBeingShown.HideCard();
        HandView.CardViewBeingShown.HideTiles();
      }
      
      if (HandView.CardViewBeingShown == this) {
        HandView.CardViewBeingShown = null;
        return;
      }
      
      ShowCard();
      ShowTiles();
      HandView.CardViewBeingPreviewed = null;
      HandView.CardViewBeingShown = this;

      // Cards with Cantrip also ask the hand to show its spark hint; HideCard clears it again.
      if (Card.HasUpgrade(Upgrade.Cantrip)) {
        HandView.TelegraphSparkHint();
      }
    }

    public void Bind(Game game, Views views, Card card) {
      Card = card;

      card.Drawn += OnDrawn;
      card.Discarded += OnDiscarded;
      card.Promoted += OnPromoted;
      card.Demoted += OnDemoted;
      card.GainedUpgrade += OnGainedUpgrade;
      card.LostUpgrade += OnLostUpgrade;

      player = game.Player;
      tooltipView = views.tooltipView;
    }

    void Unbind() {
      Card.Drawn -= OnDrawn;
      Card.Discarded -= OnDiscarded;
      Card.Promoted -= OnPromoted;
      Card.Demoted -= OnDemoted;
      Card.GainedUpgrade -= OnGainedUpgrade;
      Card.LostUpgrade -= OnLostUpgrade;
      Card = null;
    }

    /// <summary>
    /// Setting enabled to true re-arms OnDisable, so the next discard unsubscribes again.
    /// </summary>
    void OnDrawn() {
      enabled = true;

      Represent();
      Reset();
      // First sibling places the new card at the start of the hand layout, and rebuilding that
      // layout every tween frame lets neighbours slide while its width grows from 0 to 1.
      transform.SetAsFirstSibling();

      transform.localScale = new Vector3(0f, 1f, 1f);
      transform
        .DOScaleX(1f, 0.5f)
        .OnUpdate(() => LayoutRebuilder.MarkLayoutForRebuild(HandView.CardsLayout));

      HandView.UpdateCardViews();

      FMODUnity.RuntimeManager.PlayOneShot(sfxDraw);
    }

    void OnDiscarded() {
      // Disabling triggers OnDisable, so the card is unsubscribed before the shrink tween starts.
      // The view goes back to the pool only after the 0.5s shrink ends.
      enabled = false;
      HideCard();
      HideTiles();

      transform
        .DOScaleX(0f, 0.5f)
        .OnUpdate(() => LayoutRebuilder.MarkLayoutForRebuild(HandView.CardsLayout))
        .OnComplete(() => {
          gameObject.SetActive(false);
          Pool.Push(this);
        });

      HandView.UpdateCardViews();
    }

    void OnDemoted() {
      // Killing earlier piece tweens stops a pending promotion from fighting this one. The sprite
      // is swapped while the piece is at scale 0, so the change is hidden.
      piece.transform.DOKill();
      DOTween.Sequence()
        .Append(piece.transform.DOScale(0f, 0.3f))
        .AppendCallback(() => SetSprite())
        .Append(piece.transform.DOScale(1f, 0.3f));
    }

    void OnPromoted() {
      // Flashes the background gold, then fades it to Light over one second.
      background.color = Colors.Gold;
      background.DOKill();
      background.DOColor(Colors.Light, 1f);

      piece.transform.DOKill();
      DOTween.Sequence()
        .Append(piece.transform.DOScale(0f, 0.3f))
        .AppendCallback(() => SetSprite())
        .Append(piece.transform.DOScale(1f, 0.5f).SetEase(Ease.OutBack));

      FMODUnity.RuntimeManager.PlayOneShot(sfxPromotion);
    }

    public void Represent() {
      SetSprite();

      // With more than four upgrades the icons shrink to 0.9 scale; for example five upgrades
      // gives 0.9, while four stays at 1.
      var isOversize = Card.UpgradeCount > 4;
      foreach (var (upgrade, image) in iconByUpgrade) {
        image.gameObject.SetActive(Card.HasUpgrade(upgrade));
        image.transform.localScale = isOversize ? 0.9f * Vector3.one : Vector3.one;
      }
    }

    void SetSprite() {
      // In Shogi, a piece that has a demotesTo is drawn red and one without it is drawn dark.
      // Other game types keep their current color.
      piece.sprite = Card?.piece.largeSprite;
      if (Card?.piece.gameType == GameType.Shogi) {
        piece.color = Card.piece.demotesTo == null ? Colors.Dark : Colors.Red;
      }
    }

    /// <summary>
    /// A preview lifts the outline and uses the board's preview tiles but keeps its color.
    /// Selecting also turns the outline gold.
    /// </summary>
    void Preview() {
      HandView.CardViewBeingPreviewed = this;
      shownTileViews = BoardView.PreviewPlayerMoves(Card);
      outline.transform.DOKill();
      outline.transform.DOLocalMoveY(20f, 0.1f);
    }

    void ShowCard() {
      outline.transform.DOKill();
      outline.transform.DOLocalMoveY(20f, 0.1f);
      outline.DOKill();
      outline.DOColor(Colors.Gold, 0.1f);
    }

    public void ShowTiles() {
      // Releases any preview tiles first, so hovering and then clicking doesn't leave two sets on
      // the board.
      HideTiles();
      shownTileViews = BoardView.ShowPlayerMoves(Card);
    }

    public void HideTiles() {
      // Repeated calls are no-ops once the tiles are cleared.
      if (shownTileViews == null) { return; }
      BoardView.HidePlayerMoves(shownTileViews);
      shownTileViews = null;
    }

    public void HideCard() {
      outline.transform.DOKill();
      outline.transform.DOLocalMoveY(0f, 0.1f);
      outline.DOKill();
      outline.DOColor(Colors.White, 0.1f);
      HandView.ClearSparkHint();
    }

    void OnGainedUpgrade(Upgrade upgrade) {
      // The oversize test reads the count at event time. The layout is squashed to zero height,
      // the icon is toggled and every icon rescaled while hidden, and then it springs back.
      var isOversize = Card.UpgradeCount > 4;
      DOTween.Sequence()
        .Append(upgradesLayout.DOScaleY(0f, 0.2f))
        .AppendCallback(() => {
          iconByUpgrade[upgrade].gameObject.SetActive(true);
          foreach (var (u, image) in iconByUpgrade) {
            image.transform.localScale = isOversize ? 0.9f * Vector3.one : Vector3.one;
          }
        })
        .Append(upgradesLayout.DOScaleY(1f, 0.2f).SetEase(Ease.OutBack));

      FMODUnity.RuntimeManager.PlayOneShot(sfxPromotion);
    }

    void OnLostUpgrade(Upgrade upgrade) {
      var isOversize = Card.UpgradeCount > 4;
      DOTween.Sequence()
        .Append(upgradesLayout.DOScaleY(0f, 0.2f).SetEase(Ease.InBack))
        .AppendCallback(() => {
          iconByUpgrade[upgrade].gameObject.SetActive(false);
          foreach (var (u, image) in iconByUpgrade) {
            image.transform.localScale = isOversize ? 0.9f * Vector3.one : Vector3.one;
          }
        })
        .Append(upgradesLayout.DOScaleY(1f, 0.2f));
    }

    void OnDisable() => Unbind();
  }
}
