/*
 * Shows and hides one menu panel with a fade and scale tween, switching raycast blocking and
 * interactivity on its canvas groups. A screen acts on exit input only while isActive is set. Show
 * sets it at the end of the frame and Hide clears it at once. Backing out hides this screen,
 * raises BackingOut and shows the linked previous screen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Goodies;

namespace Pawnbarian.Menus
{
    public class MenuScreen : MonoBehaviour
    {
        /// <summary>
        /// A shown screen starts 10% larger and shrinks to normal size; a hidden one grows back to
        /// this size while it fades.
        /// </summary>
        const float transitionScale = 1.1f;
        const float transitionTime = 0.3f;

        [SerializeField] private CanvasGroup canvasGroup;
        [SerializeField] private bool ignoreEsc;
        [SerializeField] private bool disableWhenInvisible = true;
        [SerializeField] private bool quitApp;

        /// <summary>
        /// Collected on the first Show or Hide and reused afterwards; it holds the groups on this
        /// object and its children that follow their parent, plus this screen's own group.
        /// </summary>
        private List<CanvasGroup> childCanvasGroups;

        public event Action Hiding;
        public event Action Showing;
        public event Action BackingOut;

        protected bool isActive;
        private Coroutine lockMenuCoroutine;
        [SerializeField] MenuScreen previousMenuScreen;
        [SerializeField] UnityEvent onShow;
        [SerializeField] UnityEvent onHide;
        [SerializeField] GameObject defaultSelection;

        protected virtual void Start()
        {
            Game.instance.inputActions.Main.ExitScreen.performed += GoBack;
            InputMethodSwapper.instance.InputMethodSwapped += OnInputMethodSwapped;
        }

        private void OnDestroy() => Game.instance.inputActions.Main.ExitScreen.performed -= GoBack;

        private void OnInputMethodSwapped(InputMethodSwapper.InputMethod method)
        {
            // Only the screen currently taking input moves the selection when the input method
            // changes.
            if (!isActive) return;

            SetDefaultSelection();
        }

        public virtual void Show(bool isInstant = false)
        {
            // The coroutine runs on Game.instance because this object may still be inactive here,
            // and Unity cannot start a coroutine on an inactive object.
            lockMenuCoroutine = Game.instance.StartCoroutine(LockMenuCoroutine()); //lock before OnShow events happen

            Showing?.Invoke();
            onShow?.Invoke();

            gameObject.SetActive(true);
            SetCanvasGroups();

            foreach (var childCanvasGroup in childCanvasGroups)
            {
                childCanvasGroup.blocksRaycasts = true;
            }

            float time = isInstant ? 0 : transitionTime;
            canvasGroup.DOKill();
            canvasGroup.DOFade(1, time);
            canvasGroup.interactable = true;

            // Killing running tweens first cancels an unfinished Hide, whose completion would
            // otherwise deactivate the screen just shown.
            canvasGroup.transform.DOKill();
            canvasGroup.transform.localScale = transitionScale * Vector3.one;
            canvasGroup.transform.DOScale(Vector3.one, time);

            SetDefaultSelection();
        }

        /// <summary>
        /// Because isActive is set only at the end of the frame, input handled in the frame Show
        /// ran in, such as the press that opened this screen, is ignored.
        /// </summary>
        IEnumerator LockMenuCoroutine()
        {
            yield return CachedWaits.WaitForEndOfFrame;
            isActive = true;
        }

        public virtual void Hide(bool isInstant = false)
        {
            // Cleared right away, and kept clear by stopping a pending Show's lock, so exit input
            // is ignored while fading out.
            if (lockMenuCoroutine != null) Game.instance.StopCoroutine(lockMenuCoroutine);
            isActive = false;
            Hiding?.Invoke();
            onHide?.Invoke();
            SetCanvasGroups();

            foreach (var childCanvasGroup in childCanvasGroups)
            {
                childCanvasGroup.blocksRaycasts = false;
            }

            float time = isInstant ? 0 : transitionTime;
            canvasGroup.DOKill();
            canvasGroup.DOFade(0, time);
            canvasGroup.interactable = false;

            canvasGroup.transform.DOKill();
            // With disableWhenInvisible, the object is deactivated only after the scale tween
            // finishes, so the fade-out stays visible.
            canvasGroup.transform.DOScale(transitionScale, time).OnComplete(() => 
            {
                if (disableWhenInvisible)
                {
                    gameObject.SetActive(false);
                }
            });
        }

        private void SetCanvasGroups()
        {
            if (childCanvasGroups != null) return;

            childCanvasGroups = GetComponentsInChildren<CanvasGroup>().Where(child => !child.ignoreParentGroups).ToList();
            if (!childCanvasGroups.Contains(canvasGroup)) childCanvasGroups.Add(canvasGroup);
        }

        public virtual void SetDefaultSelection()
        {
            // Pointer users get no forced selection; other input methods get the default selection
            // when one is set.
            if (InputMethodSwapper.instance.Method == InputMethodSwapper.InputMethod.Pointer) return;

            if (defaultSelection != null)
            {
                UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(defaultSelection);
            }
        }

        /// <summary>
        /// Every screen hears the exit action. Screens with ignoreEsc skip it, an active quitApp
        /// screen quits the app, and the rest pass it to GoBack, which acts only while the screen
        /// is active.
        /// </summary>
        private void GoBack(InputAction.CallbackContext context)
        {
            if (ignoreEsc) return;

            if (quitApp && isActive)
            {
                Debug.Log("Quitting with OS button");
                Application.Quit();
                return;
            }

            GoBack();
        }

        public void GoBack()
        {
            if (!isActive) return;

            // The previous screen's Show starts its own delayed activation, so the same exit press
            // is not handled by that screen too.
            Hide(false);
            BackingOut?.Invoke();

            if (previousMenuScreen == null) return;
            previousMenuScreen.Show(false);

        }

        public void SetPreviousMenuScreen(MenuScreen screen) => previousMenuScreen = screen;
    }
}
