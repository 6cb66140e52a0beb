/*
 * Connects a Game to its on-screen presentation. Bind stores the game, binds each child view and
 * button to it, subscribes to game and player events, and hooks input actions to handlers. The
 * handlers play FMOD sounds for milestones, pop the floor-victory message, start floor transitions
 * and show or hide the turn controls when extra actions are allowed. They also fade hint graphics
 * when the player is stuck or trapped, and move UI selection for keyboard or gamepad. Calling Bind
 * a second time would add every handler again.
 */
using System;
using DG.Tweening;
using FMODUnity;
using Goodies;
using Pawnbarian.Core;
using Pawnbarian.Menus;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Pawnbarian.Presentation
{
    public class Views : MonoBehaviour
    {
        /// <summary>
        /// FMOD event ids, played through RuntimeManager.PlayOneShot by the handlers below.
        /// </summary>
        Guid                  sfxGameStart  = new Guid("9766a596-b301-4f94-8248-ecb9ca62aa05");
        Guid                  sfxFloorWin   = new Guid("b74eaac9-e8f7-4bf1-85e6-df8d16eb82fc");
        Guid                  sfxGameWin    = new Guid("244a32cf-f4b6-4161-ba76-0e5309ca3ec6");
        Guid                  sfxGameLoss   = new Guid("fe8e7213-178f-41ac-82f8-5ddbf1e3bc03");
        Guid                  sfxShopEnd    = new Guid("24e5ca6d-85e9-490a-ac0e-3be395a78615");

        public BoardView      boardView;
        public HandView       handView;
        public CardListView   deckView;
        public CardListView   discardView;
        public StatBarView    statBarView;
        /// <summary>
        /// Set by Bind and read by the selection handlers through game.Player.
        /// </summary>
        public TooltipView    tooltipView;           public Game      game;
        public LootBarView    lootBarView;
        public TutorialView   tutorialView;
        public GameOverScreen gameOverScreen;
        [SerializeField] PopMessage floorVictory;
        public TransitionView screenTransitionView;
        [SerializeField] MenuScreen ingameSettings;
        public TransitionView overlayTransitionView;
        public BouncyButton   endTurnButton;
        public ExtraActionButton extraActionButton;
        public BerserkerCounter berserkerCounter;
        public TextMeshProUGUI stuckHint;
        public Image trappedHint;
        public Transform      boardEffectsParent;

        public void Bind(Game game)
        {
            this.game = game;
            
            boardView   .Bind(game, this);
            handView    .Bind(game, this);
            deckView    .Bind(game, this);
            discardView .Bind(game, this);
            statBarView .Bind(game, this);
            lootBarView .Bind(game, this);
            tutorialView.Bind(game, this);
            
            endTurnButton    .Bind(game, this);
            // The method group is bound to the Player object that exists when Bind runs, so a
            // Player replaced later would not receive these clicks.
            endTurnButton    .onClick.AddListener(game.Player.SkipTurn);
            extraActionButton.Bind(game, this);
            berserkerCounter .Bind(game, this);
            
            game.StartingGame       += OnStartingGame;
            game.WonFloor           += OnWonFloor;
            game.WonGame            += OnWonGame;
            game.FinishedShopping   += OnFinishedShopping;
            game.LostGame           += OnLostGame;
            game.StartingFloor      += OnStartingFloor;
            // Three controls follow the same pair of events, each receiving the isInstant flag
            // unchanged.
            game.StartedAllowingExtraActions += isInstant => endTurnButton    .Show(isInstant);
            game.StoppedAllowingExtraActions += isInstant => endTurnButton    .Hide(isInstant);
            game.StartedAllowingExtraActions += isInstant => extraActionButton.Show(isInstant);
            game.StoppedAllowingExtraActions += isInstant => extraActionButton.Hide(isInstant);
            game.StartedAllowingExtraActions += isInstant => berserkerCounter .Show(isInstant);
            game.StoppedAllowingExtraActions += isInstant => berserkerCounter .Hide(isInstant);
            
            game.Player.GotStuck     += OnGotStuck;
            game.Player.GotUnstuck   += OnGotUnstuck;
            game.Player.GotTrapped   += OnGotTrapped;
            game.Player.GotUntrapped += OnGotUntrapped;
            
            // Both hints start invisible and ignore raycasts, so they neither show nor catch
            // pointer input until the player is stuck or trapped.
            stuckHint        .alpha = 0f;
            stuckHint        .raycastTarget = false;
            trappedHint      .SetAlpha(0f);
            trappedHint      .raycastTarget = false;
            
            // The lambda subscriptions ignore the callback context and just call the selection
            // helpers.
            game.inputActions.Main.OpenMenu                       .performed += OnOpenMenuPerformed;
            game.inputActions.Main.EndTurn                        .performed += OnEndTurnPerformed;
            game.inputActions.Main.HeroAction                     .performed += OnHeroActionPerformed;
            game.inputActions.Main.SelectEndTurn                  .performed += _ => SelectEndTurn();
            game.inputActions.Main.SelectHeroAction               .performed += _ => SelectHeroAction();
            game.inputActions.Main.DeselectEverything             .performed += _ => DeselectEverything();
            // Selection is cleared at the start of every floor and every shop visit, so no card or
            // button stays selected from before.
            game.StartingFloor  += (dungeon, floor, isGameStart) => DeselectEverything();
            game.StartingShopping += DeselectEverything;
        }

        /// <summary>
        /// Clears the EventSystem selection and the hand's selected card. If the game-over screen's
        /// back-to-board button is active, it becomes the selection, so keyboard and gamepad input
        /// still has a target.
        /// </summary>
        public void DeselectEverything()
        {
            EventSystem.current.SetSelectedGameObject(null);
            handView.DeselectCard();
            if (!gameOverScreen.BoardBackButton.activeSelf)  return;
            EventSystem.current.SetSelectedGameObject(gameOverScreen.BoardBackButton);
        }

        void SelectEndTurn()
        {
            // Ignored while the player isn't taking input. Otherwise everything is cleared first,
            // so a selected hand card is dropped before focus moves to the button.
            if (!game.Player.IsAcceptingInput)  return;
            DeselectEverything();
            EventSystem.current.SetSelectedGameObject(endTurnButton.gameObject);
        }


        void SelectHeroAction()
        {
            if (!game.Player.IsAcceptingInput)  return;
            DeselectEverything();
            EventSystem.current.SetSelectedGameObject(extraActionButton.gameObject);
        }
        

        void OnOpenMenuPerformed(UnityEngine.InputSystem.InputAction.CallbackContext context)
        {
            // The false argument is passed straight to MenuScreen.Show.
            ingameSettings.Show(false);
        }
        
        
        void OnEndTurnPerformed(UnityEngine.InputSystem.InputAction.CallbackContext context)
        {
            // The shortcut only acts when the button could also be pointer-clicked: interactable
            // and active in the hierarchy. It then sends a new PointerEventData through
            // OnPointerClick, the same entry a real click uses.
            if (!endTurnButton.interactable || !endTurnButton.gameObject.activeInHierarchy)  return;
            endTurnButton.OnPointerClick(new PointerEventData(EventSystem.current));
        }
        
        void OnHeroActionPerformed(UnityEngine.InputSystem.InputAction.CallbackContext context)
        {
            // Same guard as the end-turn shortcut, applied to the inner Button of the extra-action
            // control.
            if (!extraActionButton.Button.interactable || !extraActionButton.gameObject.activeInHierarchy)  return;
            extraActionButton.Button.OnPointerClick(new PointerEventData(EventSystem.current));
        }
        
        void OnGotTrapped()
        {
            // Unlike the stuck hint there is no full-alpha check, so every GotTrapped event
            // replays the fade and the punch.
            trappedHint.DOKill();
            trappedHint.DOFade(1f, .2f);
            trappedHint.transform.DOPunchScale(0.5f * Vector3.one, 0.5f);
            trappedHint.raycastTarget = true;
        }
        
        void OnGotUntrapped()
        {
            // Already invisible means nothing to undo. Otherwise DOKill stops a fade-in still
            // running before fading out.
            if (trappedHint.color.a == 0f)  return;
            trappedHint.DOKill();
            trappedHint.DOFade(0f,   .2f);
            trappedHint.raycastTarget = false;
        }
        
        void OnGotStuck()
        {
            // A fully shown hint is left alone, so repeated GotStuck events don't replay the
            // punch. A hint caught mid-fade, with alpha between 0 and 1, is killed and faded in
            // again.
            if (stuckHint.alpha == 1f)  return;
            stuckHint.DOKill();
            stuckHint.DOFade(1f, .2f);
            stuckHint.transform.DOPunchScale(0.5f * Vector3.one, 0.5f);
            stuckHint.raycastTarget = true;
        }
        
        void OnGotUnstuck()
        {
            // Same check in reverse: an already hidden hint keeps its state and raycast setting.
            if (stuckHint.alpha == 0f)  return;
            stuckHint.DOKill();
            stuckHint.DOFade(0f, .2f);
            stuckHint.raycastTarget = false;
        }
        
        void OnStartingGame()
        {
            RuntimeManager.PlayOneShot(sfxGameStart);
        }
        
        void OnLostGame()
        {
            RuntimeManager.PlayOneShot(sfxGameLoss);
        }
        
        void OnFinishedShopping()
        {
            RuntimeManager.PlayOneShot(sfxShopEnd);
        }

        void OnWonGame()
        {
            // An empty sequence serves as a two-second timer before the win sound plays.
            DOTween.Sequence()
                .AppendInterval(2f)
                .AppendCallback(() => RuntimeManager.PlayOneShot(sfxGameWin));
        }

        void OnWonFloor()
        {
            RuntimeManager.PlayOneShot(sfxFloorWin);
            // The sound and the message start together; any delay before the message appears
            // belongs to that PopMessage's own Pop.
            floorVictory.Pop();
        }

        void OnStartingFloor(Dungeon dungeon, int floorIndex, bool isGameStart)
        {
            // Floor data is passed through unchanged; isGameStart lets the transition tell the
            // first floor of a run from later ones.
            screenTransitionView.ShowFloor(dungeon, floorIndex, isGameStart);
        }
    }
}
