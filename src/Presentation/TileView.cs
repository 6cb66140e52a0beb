/*
 * Presents one board tile: it binds to a Tile model, listens to the tile's attack, blight and unit
 * events, and mirrors them as fading overlays, particles and tooltip refreshes. Pointer hover and
 * UI navigation both go through one focus path. Entering highlights this tile, the tiles its enemy
 * attacks and the enemies attacking it, and leaving fades them all. A short left press, or a
 * submit, plays the hand's current card on this tile, but only after MarkPlayerMove has flagged it
 * as a target. Bind must run before any handler, since tile, boardView and tooltipView are set
 * only there.
 */
using DG.Tweening;
using FMODUnity;
using Pawnbarian.Core;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Pawnbarian.Presentation
{
    public class TileView : MonoBehaviour, IPointerEnterHandler, IPointerDownHandler, IPointerClickHandler, IPointerUpHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler, ISubmitHandler
    {
        [SerializeField] private Image movementTelegraph;
        /// <summary>
        /// One overlay per damage level, indexed by tile.Damage - 1, so damage 1 uses element 0.
        /// </summary>
        [SerializeField] private Image[] attackTelegraphs;
        [SerializeField] private Image focusHighlight;
        [SerializeField] private float focusAlpha;
        [SerializeField] private Image attackTargetHighlight;
        [SerializeField] private float attackTargetAlpha;
        [SerializeField] private ParticleSystem blight;
        private BoardView boardView;
        /// <summary>
        /// Other TileViews read this flag through boardView.ViewsByTile to tell whether the
        /// attacking enemy's tile is hovered.
        /// </summary>
        private bool isFocused;
        /// <summary>
        /// Set by MarkPlayerMove and cleared by HidePlayerMove; OnSubmit ignores input unless it is
        /// set.
        /// </summary>
        private bool isValidMovementTarget;
        private Tile tile;
        private TooltipView tooltipView;
        /// <summary>
        /// FMOD event played as a one-shot each time blight is added.
        /// </summary>
        private Guid sfxBlight = Guid.Parse("{fbb37e23-05db-4a88-9e0a-98b8ad5eb279}");

        [SerializeField] private Image stairs;
        public Image Stairs { get => stairs; private set => stairs = value; }
        public HandView HandView { get => handView; set => handView = value; }
        public Tile Tile { get => tile; }

        private HandView handView;

        /// <summary>
        /// A press counts as a click only if it is released within pointerDownTimeout seconds. The
        /// timer is reset on press, advanced while held and compared on click.
        /// </summary>
        private bool isPointerDown;
        private float pointerDownTimer;
        private const float pointerDownTimeout = .5f;

        /// <summary>
        /// The timer only advances while the button is held, and it keeps its value after release
        /// until the next press resets it.
        /// </summary>
        private void Update()
        {
            if (isPointerDown)
            {
                pointerDownTimer += Time.deltaTime;
            }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            // Null event data counts as a left press; right and middle presses are ignored here
            // and in the two handlers below.
            if ((eventData?.button ?? PointerEventData.InputButton.Left) != PointerEventData.InputButton.Left)
            {
                return;
            }

            isPointerDown = true;
            pointerDownTimer = 0;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if ((eventData?.button ?? PointerEventData.InputButton.Left) != PointerEventData.InputButton.Left)
            {
                return;
            }

            isPointerDown = false;
            // With Update adding frame time, a 0.7 s hold gives 0.7 > 0.5, so the release is
            // dropped as a long press rather than a click.
            if (pointerDownTimer > pointerDownTimeout)
            {
                return;
            }

            // Clicks go through OnSubmit so that mouse and navigation input share the same target
            // and lock checks.
            OnSubmit(eventData);
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if ((eventData?.button ?? PointerEventData.InputButton.Left) != PointerEventData.InputButton.Left)
            {
                return;
            }

            isPointerDown = false;
        }

        public void OnSubmit(BaseEventData eventData)
        {
            if (!isValidMovementTarget)
            {
                return;
            }

            // While the tutorial locks this tile, it refuses the move even when it is marked as a
            // target.
            if (tile.IsTutorialLocked)
            {
                return;
            }

            HandView.PlayCurrentCard(tile);
        }

        /// <summary>
        /// Also reached from OnSelect with null, which is safe because eventData is never read.
        /// </summary>
        public void OnPointerEnter(PointerEventData eventData)
        {
            isFocused = true;
            HighlightFocus();
            HighlightAttackTargets();
            HighlightAttackSources();
            tooltipView.Show(tile.GetTooltip());

            // Hovering a tile that holds an upgrade item forwards the hover to the item's card;
            // OnPointerExit sends the matching unhover.
            if (tile.Unit is UpgradeItem item)
            {
                item.Card.InvokeHovered();
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            isFocused = false;
            FadeFocus();
            FadeAttackTargets();
            FadeAttackSources();
            tooltipView.Hide();

            if (tile.Unit is UpgradeItem item)
            {
                item.Card.InvokeUnhovered();
            }
        }

        public void Bind(Game game, Views views, Tile tile)
        {
            this.boardView = views.boardView;
            this.tooltipView = views.tooltipView;
            this.tile = tile;
            // Renames the GameObject after the tile position, which makes tiles tell apart in the
            // scene hierarchy.
            name = $"Tile {tile.Position}";

            tile.AttackSourceAdded += AddAttack;
            tile.AttackSourceRemoved += RemoveAttack;
            tile.BlightAdded += AddBlight;
            tile.BlightRemoved += RemoveBlight;
            tile.UnitEntered += OnUnitEntered;
            tile.UnitExited += OnUnitExited;
        }

        /// <summary>
        /// Runs after the tile's damage has already risen, with the attacking enemy or with null
        /// for blight. If this tile is focused, it reddens the attacker. If the attacker's own tile
        /// is focused, it marks this tile as a target. It then swaps telegraphs: Damage 2 shows
        /// index 1 and hides index 0, while Damage 1 shows index 0 and hides nothing, because the
        /// old index is -1.
        /// </summary>
        private void AddAttack(Enemy enemy)
        {
            if (isFocused)
            {
                tooltipView.Show(tile.GetTooltip());
            }

            if (enemy != null)
            {
                if (isFocused)
                {
                    boardView.ViewsByUnit[enemy].HighlightAsAttackSource();
                }

                if (boardView.ViewsByTile[enemy.Tile].isFocused)
                {
                    HighlightAsAttackTarget();
                }
            }

            var newDamageIndex = tile.Damage - 1;
            var oldDamageIndex = newDamageIndex - 1;

            // With three overlays and Damage 4, index 3 does not exist, so the method returns
            // before hiding, and index 2 stays visible as the top level.
            if (newDamageIndex >= attackTelegraphs.Length)
            {
                return;
            }

            ShowTelegraph(newDamageIndex);

            if (oldDamageIndex < 0)
            {
                return;
            }

            HideTelegraph(oldDamageIndex);
        }

        /// <summary>
        /// Mirrors AddAttack after damage has dropped: Damage 1 hides index 1 and shows index 0,
        /// while Damage 0 hides index 0 and shows nothing.
        /// </summary>
        private void RemoveAttack(Enemy enemy)
        {
            if (isFocused)
            {
                tooltipView.Show(tile.GetTooltip());
            }

            if (enemy != null)
            {
                if (isFocused)
                {
                    boardView.ViewsByUnit[enemy].FadeAsAttackSource();
                }

                if (boardView.ViewsByTile[enemy.Tile].isFocused)
                {
                    FadeAsAttackTarget();
                }
            }

            var newDamageIndex = tile.Damage - 1;
            var oldDamageIndex = newDamageIndex + 1;


            // With three overlays and Damage falling from 4 to 3, the old index 3 is out of range,
            // so index 2 is kept, matching what AddAttack left shown.
            if (oldDamageIndex >= attackTelegraphs.Length)
            {
                return;
            }

            HideTelegraph(oldDamageIndex);

            if (newDamageIndex < 0)
            {
                return;
            }

            ShowTelegraph(newDamageIndex);
        }

        private void HideTelegraph(int index)
        {
            // Killing the running tween first stops a pending fade-in from fighting this fade-out;
            // the object is deactivated only once the fade finishes.
            attackTelegraphs[index].DOKill();
            attackTelegraphs[index].DOFade(0, .5f).OnComplete(() =>
            {
                attackTelegraphs[index].gameObject.SetActive(false);
            });
        }

        private void ShowTelegraph(int index)
        {
            attackTelegraphs[index].DOKill();
            // The object is activated before fading, so the fade-in is visible even if an earlier
            // hide had deactivated it.
            attackTelegraphs[index].gameObject.SetActive(true);
            attackTelegraphs[index].DOFade(1, .5f);
        }

        private void AddBlight(bool emitExtras)
        {
            // Blight counts as one damage level; passing null refreshes the tooltip and telegraph
            // but skips the enemy highlighting.
            AddAttack(null);

            blight.Play();
            if (emitExtras)
            {
                blight.Emit(10);
            }
            var emission = blight.emission;
            // The emission rate grows with the blight count: 1 blight gives (1+1)*0.5 = 1.0 and 2
            // blights give 1.5.
            emission.rateOverTimeMultiplier = (1 + tile.Blights) * .5f;
            RuntimeManager.PlayOneShot(sfxBlight);
        }

        private void RemoveBlight()
        {
            RemoveAttack(null);

            // Particles stop only when the last blight is gone; the rate is still recomputed, to
            // 0.5 at zero.
            if (tile.Blights == 0)
            {
                blight.Stop();
            }

            var emission = blight.emission;
            emission.rateOverTimeMultiplier = (1 + tile.Blights) * .5f;
        }

        /// <summary>
        /// Shows a white preview without setting isValidMovementTarget, so clicks are still
        /// ignored; the delay lets callers stagger several tiles.
        /// </summary>
        public void TelegraphPlayerMove(float delay = 0)
        {
            movementTelegraph.gameObject.SetActive(true);
            movementTelegraph.DOKill();
            movementTelegraph.DOColor(Colors.White, .2f).SetDelay(delay);
        }

        public void MarkPlayerMove(float delay = 0)
        {
            // Gold marks a legal move, and only this path enables OnSubmit.
            isValidMovementTarget = true;

            movementTelegraph.gameObject.SetActive(true);
            movementTelegraph.DOKill();
            movementTelegraph.DOColor(Colors.Gold, .2f).SetDelay(delay);
        }

        public void HidePlayerMove(float delay = 0)
        {
            // The flag is cleared at once, so a click during the 0.2 s fade no longer plays a
            // card.
            isValidMovementTarget = false;

            movementTelegraph.DOKill();
            movementTelegraph.DOColor(Colors.TransparentWhite, .2f).SetDelay(delay).OnComplete(() =>
            {
                movementTelegraph.gameObject.SetActive(false);
            });
        }

        private void HighlightFocus()
        {
            focusHighlight.gameObject.SetActive(true);
            focusHighlight.DOKill();
            focusHighlight.DOFade(focusAlpha, .2f);
        }

        private void FadeFocus()
        {
            focusHighlight.DOKill();
            focusHighlight.DOFade(0, .2f).OnComplete(() =>
            {
                focusHighlight.gameObject.SetActive(false);
            });
        }

        private void HighlightAttackTargets()
        {
            // Only a tile holding an Enemy has attack targets to show; on any other tile, hover
            // highlights nothing here.
            if (tile.Unit is not Enemy enemy)
            {
                return;
            }

            foreach (var target in enemy.AttackTargets.Select(t => boardView.ViewsByTile[t]))
            {
                target.HighlightAsAttackTarget();
            }
        }

        private void FadeAttackTargets()
        {
            if (tile.Unit is not Enemy enemy)
            {
                return;
            }

            foreach (var target in enemy.AttackTargets.Select(t => boardView.ViewsByTile[t]))
            {
                target.FadeAsAttackTarget();
            }
        }

        private void HighlightAttackSources()
        {
            // The keys of AttackSources are the enemies attacking this tile, and each is looked up
            // as a unit view to be reddened.
            foreach (var source in tile.AttackSources.Keys.Select(e => boardView.ViewsByUnit[e]))
            {
                source.HighlightAsAttackSource();
            }
        }

        private void FadeAttackSources()
        {
            foreach (var source in tile.AttackSources.Keys.Select(e => boardView.ViewsByUnit[e]))
            {
                source.FadeAsAttackSource();
            }
        }

        private void HighlightAsAttackTarget()
        {
            attackTargetHighlight.gameObject.SetActive(true);
            attackTargetHighlight.DOKill();
            attackTargetHighlight.DOFade(attackTargetAlpha, .2f);
        }

        private void FadeAsAttackTarget()
        {
            attackTargetHighlight.DOKill();
            attackTargetHighlight.DOFade(0, .2f).OnComplete(() =>
            {
                attackTargetHighlight.gameObject.SetActive(false);
            });
        }

        /// <summary>
        /// A unit entering or leaving changes the tile's tooltip text, so an open tooltip is
        /// refreshed only while the tile is focused.
        /// </summary>
        private void OnUnitEntered(Unit unit)
        {
            if (!isFocused)
            {
                return;
            }

            tooltipView.Show(tile.GetTooltip());
        }

        private void OnUnitExited(Unit unit)
        {
            if (!isFocused)
            {
                return;
            }

            tooltipView.Show(tile.GetTooltip());
        }

        public void OnSelect(BaseEventData eventData)
        {
            // Navigation selection reuses the hover path, so gamepad and keyboard users get the
            // same highlights and tooltip.
            OnPointerEnter(null);
        }

        public void OnDeselect(BaseEventData eventData)
        {
            OnPointerExit(null);
        }
    }
}
