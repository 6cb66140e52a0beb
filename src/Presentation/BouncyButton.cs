/*
 * A UI button that grows its target graphic while hovered or selected, wobbles and plays a sound
 * on submit, and can hide or show itself by scaling. Keyboard or gamepad selection is routed
 * through the same hover path as the pointer. Clicks go through OnSubmit, after an optional check
 * that rejects long presses. All scale changes are blendable tweens sized as fractions of the
 * scale captured in Awake, so the grow and shrink steps cancel out exactly.
 */
namespace Pawnbarian.Presentation
{
    using System;
    using UnityEngine;
    using UnityEngine.UI;
    using DG.Tweening;
    using Goodies;
    using UnityEngine.EventSystems;

    public class BouncyButton : Button
    {
        Vector3 baseScale;
        
        /// <summary>
        /// When false, customSound, if not blank, must be a GUID string; it is parsed on each
        /// submit.
        /// </summary>
        public bool playDefaultSounds = true;
        public string customSound;
        public bool keepSelection;

        Guid sfxButtonHovered = new Guid("{ff01187f-7c10-42d6-a0f2-bf1698342e13}");
        Guid sfxButtonClicked = new Guid("{1eee4463-1d0f-4157-9a72-a40d3c66b8de}");

        bool isHovered;

        [SerializeField]
        bool timeoutLongTap;

        bool isPointerDown;
        float pointerDownTimer;
        const float pointerDownTimeout = 0.5f;

        protected override void Awake()
        {
            baseScale = targetGraphic.transform.localScale;
        }
        
        protected override void OnDisable()
        {
            // Disabling kills any running tweens and restores the stored scale, so a button
            // disabled mid-hover does not stay enlarged, and the next hover grows it again.
            targetGraphic.transform.DOKill();
            targetGraphic.transform.localScale = baseScale;
            isHovered = false;
            base.OnDisable();
        }

        public void Bind(Game game, Views views)
        {
            // The button is interactable only while the player accepts input.
            game.Player.StartedAcceptingInput += () => interactable = true;
            game.Player.StoppedAcceptingInput += () => interactable = false;
        }

        public override void OnPointerEnter(PointerEventData eventData)
        {
            // A selection while the pointer already hovers, or the reverse, grows nothing more.
            if (!this.IsInteractable() || isHovered)
            {
                return;
            }

            isHovered = true;
            if (playDefaultSounds)
            {
                FMODUnity.RuntimeManager.PlayOneShot(sfxButtonHovered);
            }
            // Adds 20% of the base scale over 0.2 s. OnPointerExit subtracts the same amount, and
            // the blendable tweens add up rather than replacing each other.
            targetGraphic.transform.DOBlendableScaleBy(0.2f * baseScale, 0.2f);
            
            base.OnPointerEnter(eventData);
        }

        public override void OnSelect(BaseEventData eventData)
        {
            // Pointer-driven selection is skipped here because pointer enter already handles the
            // hover.
            if (eventData is PointerEventData)
            {
                return;
            }
            
            OnPointerEnter(null);

            base.OnSelect(eventData);
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            if (eventData is PointerEventData)
            {
                return;
            }
            
            OnPointerExit(null);

            base.OnDeselect(eventData);
        }

        public override void OnSubmit(BaseEventData eventData)
        {
            // For pointer events, only the left button (value 0) submits.
            if (eventData is PointerEventData pointer)
            {
                if (pointer?.button != 0)
                {
                    return;
                }
            }

            if (!this.IsInteractable())
            {
                return;
            }

            if (!keepSelection)
            {
                // Clearing the selection also fires OnDeselect, which shrinks the button back.
                EventSystem.current.SetSelectedGameObject(null);
            }
            
            if (playDefaultSounds)
            {
                FMODUnity.RuntimeManager.PlayOneShot(sfxButtonClicked);
            }
            else if (!string.IsNullOrWhiteSpace(customSound))
            {
                FMODUnity.RuntimeManager.PlayOneShot(new Guid(customSound));
            }
            
            Wobble();

            // The base submit is what invokes the button's click listeners.
            base.OnSubmit(eventData);
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            if (eventData?.button != 0)
            {
                return;
            }

            isPointerDown = true;
            pointerDownTimer = 0.0f;
        }

        public override void OnPointerClick(PointerEventData eventData)
        {
            if (eventData?.button != 0)
            {
                return;
            }

            isPointerDown = false;
            // A press held longer than 0.5 s does not click on a button that times out long taps.
            if (pointerDownTimer > pointerDownTimeout)
            {
                return;
            }
            
            // Clicks skip the base click handling and go through OnSubmit, so they get the same
            // sound, wobble and checks.
            OnSubmit(eventData);
        }

        public override void OnPointerUp(PointerEventData eventData)
        {
            if (eventData?.button != 0)
            {
                return;
            }

            isPointerDown = false;
        }

        void Update()
        {
            if (isPointerDown && timeoutLongTap)
            {
                // Without timeoutLongTap, the timer stays at 0 and never blocks a click.
                pointerDownTimer += Time.deltaTime;
            }
        }

        void Wobble()
        {
            // Shrinks by 10% of the base scale and grows back, each step taking 0.05 s, for a net
            // change of zero.
            DOTween.Sequence()
                .Append(targetGraphic.transform.DOBlendableScaleBy(-0.1f * baseScale, 0.05f))
                .Append(targetGraphic.transform.DOBlendableScaleBy(0.1f * baseScale, 0.05f));
        }

        public override void OnPointerExit(PointerEventData eventData)
        {
            if (!isHovered)
            {
                return;
            }

            isHovered = false;
            targetGraphic.transform.DOBlendableScaleBy(-0.2f * baseScale, 0.2f);

            base.OnPointerExit(eventData);
        }

        public void Hide(bool isInstant)
        {
            // Hide and Show scale the button's own transform, not the target graphic. Killing
            // tweens first lets a quick show after a hide win cleanly.
            this.transform.DOKill();

            if (isInstant)
            {
                this.transform.localScale = Vector3.zero;
                this.gameObject.SetActive(false);
                return;
            }

            this.transform.DOScale(0.0f, 0.2f)
                .OnComplete(() =>
                    gameObject.SetActive(false));
        }

        public void Show(bool isInstant)
        {
            this.transform.DOKill();

            if (isInstant)
            {
                this.transform.localScale = Vector3.one;
                this.gameObject.SetActive(true);
                return;   
            }

            gameObject.SetActive(true);
            this.transform.DOScale(1.0f, 0.2f);
        }
    }
}
