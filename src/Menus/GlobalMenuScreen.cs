/*
 * Controls the menu backdrop, whose particles play while it is shown. After a restart aimed at a
 * dungeon it hides itself, and StartGame and ContinueGame hide it before passing control to the
 * game.
 */
using Pawnbarian.Presentation;
using UnityEngine;

namespace Pawnbarian.Menus
{
    public class GlobalMenuScreen : MenuScreen
    {
        [SerializeField] RectTransform rectTransform;
        [SerializeField] ParticleSystem backgroundParticles;
        [SerializeField] Game game;

        void Awake()
        {
            // Hides only when a restarter exists and targets a dungeon; otherwise the screen stays
            // as the base class left it.
            if (GameRestarter.instance == null) return;
            if (GameRestarter.instance.restartTarget != RestartTarget.Dungeon) return;
            Hide(false);
        }

        public override void Show(bool isInstant = false)
        {
            base.Show(isInstant);
            backgroundParticles.Play();
        }

        public override void Hide(bool isInstant = false)
        {
            // An instant hide clears particles at once; otherwise emission stops and live
            // particles finish.
            backgroundParticles.Stop(true, isInstant ? ParticleSystemStopBehavior.StopEmittingAndClear : ParticleSystemStopBehavior.StopEmitting);
            base.Hide(isInstant);
        }

        void OnRectTransformDimensionsChange()
        {
            var shapeModule = backgroundParticles.shape;
            // Keeps the particle emission shape matched to the rect's size whenever the rect is
            // resized.
            shapeModule.scale = rectTransform.rect.size;
        }

        public void StartGame()
        {
            Hide(false);
            game.StartGame(false);
        }

        public void ContinueGame()
        {
            Hide(false);
            game.ContinueGame();
        }
    }
}
