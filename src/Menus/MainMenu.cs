/*
 * Runs the entry menu. Awake applies the supporter key art and, if a GameRestarter exists, picks
 * what appears after a restart: character select, dungeon select, the dungeon itself, or this
 * menu. Start, which is skipped on a dungeon restart, shows the continue block when saved run data
 * exists, starts the menu music (stopped once a game starts) and sets the default selection.
 * NewGameConditional sends first-launch players to dungeon select and everyone else to character
 * select.
 */
using System;
using DG.Tweening;
using FMOD.Studio;
using Pawnbarian.Presentation;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Pawnbarian.Menus
{
    public class MainMenu : MenuScreen
    {
        [SerializeField] Game game;
        [SerializeField] VerticalLayoutGroup layoutGroup;
        [SerializeField] GameObject continueParent;
        [SerializeField] TMPro.TextMeshProUGUI continueInfo;
        [SerializeField] GameObject continueButton;
        [SerializeField] GameObject newGameButton;
        [SerializeField] MenuScreen characterSelect;
        [SerializeField] MenuScreen dungeonSelect;
        [SerializeField] Image keyArt;
        [SerializeField] Sprite keyArtGold;

        Guid music = new("{cde6816a-feee-48b0-a45b-04b55c15f9ba}");
        bool isDungeonRestart;

        void Awake()
        {
            // Subscribed before the check, so a later confirmation also swaps in the gold art.
            game.ConfirmedSupporterColor += SetSupporterColor;
            if (game.IsSupporter)
            {
                SetSupporterColor();
            }
            
            if (GameRestarter.instance == null) return;

            switch (GameRestarter.instance.restartTarget)
            {
                default:
                    break;
                case RestartTarget.CharacterSelect:
                    Hide(true);
                    // The Show call is queued on a DOTween sequence rather than run directly
                    // inside Awake.
                    DOTween.Sequence().AppendCallback(() => characterSelect.Show());
                    break;
                case RestartTarget.DungeonSelect:
                    Hide(true);
                    DOTween.Sequence().AppendCallback(() => dungeonSelect.Show());
                    break;
                case RestartTarget.Dungeon:
                    // This flag makes Start skip menu setup and music.
                    isDungeonRestart = true;
                    Hide(true);
                    break;
                case RestartTarget.MainMenu:
                    break;
            }
        }

        void SetSupporterColor()
        {
            keyArt.sprite = keyArtGold;
        }

        protected override void Start()
        {
            if (isDungeonRestart) return;
            if (game.RunDataExists)
            {
                continueParent.SetActive(true);
                this.continueInfo.text = game.RunData.ToString();
            }
            else
            {
                continueParent.SetActive(false);
            }
            game.StartingGame += OnStartingGame;

            GameSound.instance.SetGameState(GameSound.State.Menu);
            GameSound.instance.GetEvent(music).start();
            isActive = true;
            SetDefaultSelection();
            base.Start();
        }

        void OnStartingGame()
        {
            GameSound.instance.GetEvent(music).stop(STOP_MODE.ALLOWFADEOUT);
        }

        public override void SetDefaultSelection()
        {
            // Pointer users get no preselected button; otherwise Continue is focused when visible,
            // else New Game.
            if (InputMethodSwapper.instance.Method == InputMethodSwapper.InputMethod.Pointer)
                return;
            
            EventSystem.current.SetSelectedGameObject(continueButton.activeInHierarchy ? continueButton : newGameButton);
        }

        public void NewGameConditional()
        {
            if (game.isFirstLaunch)
            {
                dungeonSelect.Show();    
            }
            else
            {
                characterSelect.Show();
            }
        }
    }
}
