/*
 * Shows the player's hand as card views and routes card selection from keyboard, gamepad and
 * pointer to them. Bind must run first. It wires player and game events to draw, discard and clear
 * the selection, and wires input actions to stepping or jumping through cardViews. Every selection
 * method reads cardViews by index, and that list changes only when UpdateCardViews rescans the
 * layout. Drawing a card therefore does not make it reachable by index until that rescan.
 * CardViewBeingShown and CardViewBeingPreviewed are the shared selection state. Activating an
 * action, playing a card outside the shop, or calling DeselectCard hides and clears them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using FMOD.Studio;
using FMODUnity;
using Pawnbarian.Core;
using UnityEngine;
using UnityEngine.UI;
using Goodies;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

namespace Pawnbarian.Presentation
{
    public class HandView : MonoBehaviour
    {
        [field: SerializeField] public RectTransform CardsLayout { get; private set; }
        public BoardView BoardView { get; private set; }
        /// <summary>
        /// The selected card. The step methods move from its index, and PlayCurrentCard plays its
        /// card, so it must be set before that call.
        /// </summary>
        public CardView CardViewBeingShown { get; set; }
        public CardView CardViewBeingPreviewed { get; set; }
        
        [SerializeField] private CardViewPool cardViewPool;
        private Game game;
        /// <summary>
        /// Ordered selectable views, where index 0 is the first card for SelectNextCard and the
        /// direct-pick keys. UpdateCardViews replaces the whole list.
        /// </summary>
        private List<CardView> cardViews = new List<CardView>();
        private Image image;
        private Player player;
        private Views views;
        public event Action SparkHintTelegraphed;
        public event Action SparkHintCleared;
        /// <summary>
        /// FMOD event GUID for the spark-hint sound. It becomes an instance on the first telegraph.
        /// </summary>
        private Guid sfxSparkHintID = new Guid("{620f42ee-d26c-4776-a5f0-75ced912e4f6}");
        private EventInstance sfxSparkHint;
        [SerializeField] private Image gamepadL;
        [SerializeField] private Image gamepadR;
        [SerializeField] private List<GameObject> gamepadHints;

        public void Bind(Game game, Views views)
        {
            BoardView = views.boardView;
            game.Player.DrewSomeCard += Draw;
            game.Player.DiscardedSomeCard += Discard;
            game.Player.ActivatedAction += OnActivatedAction;
            // A floor swap only drops the reference. Unlike DeselectCard, it does not hide the
            // card or its tiles.
            game.SwappingFloor += () => CardViewBeingShown = null;
            game.LostGame += OnLostGame;
            player = game.Player;
            this.game = game;
            this.views = views;
            game.inputActions.Main.SelectNextCard.performed += _ => SelectNextCard();
            game.inputActions.Main.SelectPreviousCard.performed += _ => SelectPreviousCard();
            game.inputActions.Main.SelectNextOrPreviousCard.performed += ctx =>
            {
                Vector2 direction = ctx.ReadValue<Vector2>();
                // A left or up push moves to the previous card. Any other direction, including a
                // neutral (0,0), moves to the next one.
                if (direction.x < 0 || direction.y > 0)
                    SelectPreviousCard();
                else
                    SelectNextCard();
            };
            
            // The direct-pick keys map to zero-based indices 0 to 2. Select ignores an index past
            // the end, so pressing the third key with two cards does nothing.
            game.inputActions.Main.SelectCard1.performed += _ => Select(0);
            game.inputActions.Main.SelectCard2.performed += _ => Select(1);
            game.inputActions.Main.SelectCard3.performed += _ => Select(2);

            // Hints show only when the gamepad is the current method and the setting is on. This
            // is checked once here and again whenever either of those changes.
            bool gamepadMethod = InputMethodSwapper.instance.Method == InputMethodSwapper.InputMethod.Gamepad;
            foreach (GameObject gamepadHint in gamepadHints)
                gamepadHint.SetActive(gamepadMethod && game.Settings.ShowGamepadHints);
            InputMethodSwapper.instance.InputMethodSwapped += _ => ShowGamepadHints();
            game.Settings.ShowGamepadHintsChanged += _ => ShowGamepadHints();
        }

        private void ShowGamepadHints()
        {
            bool gamepadMethod = InputMethodSwapper.instance.Method == InputMethodSwapper.InputMethod.Gamepad;
            foreach (GameObject gamepadHint in gamepadHints)
                gamepadHint.SetActive(gamepadMethod && game.Settings.ShowGamepadHints);
        }

        /// <summary>
        /// Steps left without wrapping. With nothing selected it jumps to the last card, and at
        /// index 0 it returns before the tooltip call. With 3 cards and index 1 shown, it selects
        /// index 0.
        /// </summary>
        private void SelectPreviousCard()
        {
            if (!player.IsAcceptingInput)
                return;
            if (cardViews.Count == 0)
                return;
            if (CardViewBeingShown == null)
                Select(cardViews.Count - 1);
            else
            {
                int previousIndex = cardViews.IndexOf(CardViewBeingShown) - 1;
                if (previousIndex < 0)
                    return;
                Select(previousIndex);
            }

            CardViewBeingShown.ShowTooltip();
        }

        /// <summary>
        /// Mirrors SelectPreviousCard: with nothing selected it picks index 0. At the last card
        /// (index 2 of 3, where 3 &gt;= 3) it returns without selecting or showing a tooltip.
        /// </summary>
        private void SelectNextCard()
        {
            if (!player.IsAcceptingInput)
                return;
            if (cardViews.Count == 0)
                return;
            if (CardViewBeingShown == null)
                Select(0);
            else
            {
                int nextIndex = cardViews.IndexOf(CardViewBeingShown) + 1;
                if (nextIndex >= cardViews.Count)
                    return;
                Select(nextIndex);
            }

            CardViewBeingShown.ShowTooltip();
        }

        /// <summary>
        /// Hides the card and tiles of both the previewed and the shown view, then clears both
        /// references.
        /// </summary>
        private void OnActivatedAction()
        {
            if (CardViewBeingPreviewed != null)
            {
                CardViewBeingPreviewed.HideCard();
                CardViewBeingPreviewed.HideTiles();
                CardViewBeingPreviewed = null;
            }

            if (CardViewBeingShown != null)
            {
                CardViewBeingShown.HideCard();
                CardViewBeingShown.HideTiles();
                CardViewBeingShown = null;
            }
        }

        private void OnLostGame()
        {
            // With the raycaster off, this canvas stops receiving pointer events. The input-action
            // subscriptions are not removed here.
            GetComponent<GraphicRaycaster>().enabled = false;
        }

        private void Draw(Card card)
        {
            // The pooled view is bound to the card, but this method does not add it to cardViews.
            CardView cardView = cardViewPool.Pop();
            cardView.HandView = this;
            cardView.BoardView = BoardView;
            cardView.Bind(game, views, card);
            cardView.Pool = cardViewPool;

            // The L/R icons fade in only when this draw produced the hand's first card (count 1).
            // DOKill stops a fade-out that is still running so the two tweens do not fight.
            if (game.Player.Hand.Count > 1)
                return;
            
            gamepadL.DOKill();
            gamepadL.DOFade(1f, 0.2f);
            
            gamepadR.DOKill();
            gamepadR.DOFade(1f, 0.2f);
        }
        
        private void Discard(Card card)
        {
            // The L/R icons fade out only once the hand is empty.
            if (game.Player.Hand.Count > 0)
                return;
            
            gamepadL.DOKill();
            gamepadL.DOFade(0f, 0.2f);
            
            gamepadR.DOKill();
            gamepadR.DOFade(0f, 0.2f);
        }

        /// <summary>
        /// Needs CardViewBeingShown to be set. Tiles are hidden after the play. In the Shopping
        /// state they are shown again and the card stays selected; otherwise the card is hidden and
        /// both selection references are cleared.
        /// </summary>
        public void PlayCurrentCard(Tile targetTile)
        {
            player.PlayCard(CardViewBeingShown.Card, targetTile);
            CardViewBeingShown.HideTiles();
            
            if (game.State == Game.GameState.Shopping)
            {
                CardViewBeingShown.ShowTiles();
                return;
            }

            CardViewBeingShown.HideCard();
            CardViewBeingShown = null;
            CardViewBeingPreviewed = null;
        }

        /// <summary>
        /// Checks only the upper bound; the step methods keep the index non-negative. Everything is
        /// deselected before the chosen view's Select runs, so earlier selections are cleared
        /// first.
        /// </summary>
        public void Select(int index)
        {
            if (!game.Player.IsAcceptingInput)
                return;
            
            if (index >= cardViews.Count)
                return;
            
            views.DeselectEverything();
            cardViews[index].Select();
        }

        public void UpdateCardViews()
        {
            // Collects enabled CardView components among CardsLayout's direct children, in child
            // order.
            cardViews = CardsLayout
                .GetComponentsInDirectChildren<CardView>(true)
                .Where(cardView => cardView.enabled)
                .ToList();
        }

        public void TelegraphSparkHint()
        {
            // Does nothing unless the enemy manager reports that a hint is needed. Listeners are
            // notified before the sound starts.
            if (!game.EnemyManager.SparkHintNeeded)
                return;
            SparkHintTelegraphed?.Invoke();
            // One instance is made on the first telegraph and restarted on each later one, so
            // ClearSparkHint stops the only one.
            if (!sfxSparkHint.isValid())
                sfxSparkHint = RuntimeManager.CreateInstance(sfxSparkHintID);
            sfxSparkHint.start();
        }
        
        public void ClearSparkHint()
        {
            // Listeners are notified on every call, and the sound stops with a fade-out.
            SparkHintCleared?.Invoke();
            sfxSparkHint.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        }

        public void DeselectCard()
        {
            // Does nothing when no card is shown. Unlike OnActivatedAction, it leaves
            // CardViewBeingPreviewed untouched.
            if (CardViewBeingShown == null)
                return;
            
            CardViewBeingShown.HideCard();
            CardViewBeingShown.HideTiles();
            CardViewBeingShown = null;
        }
    }
}
