/*
 * Draws a line-renderer chain that appears and disappears by scaling, and tweens its color between
 * Mid and Gold. The added and removed sounds play only when visibility actually changes, tracked
 * by isVisible. LineColor replaces the gradient's color keys with one key and keeps its alpha
 * keys, so tweening it recolors the whole line without touching transparency. ReverseChain flips
 * the point order.
 */
using UnityEngine;
using DG.Tweening;
using System.Linq;
using Goodies;
using System;

namespace Pawnbarian.Presentation {
  public class ChainFx : MonoBehaviour {
    [SerializeField] LineRenderer lineRenderer;

    Gradient gradient = new Gradient();
    bool isVisible;
    Tween colorTween;

    Guid sfxAdded = new Guid("{5f8c4f25-2d7f-48e1-8abf-c17413bdb1d1}");
    Guid sfxRemoved = new Guid("{8f7e76ac-d5fd-4f02-ac42-95f5c0384918}");

    /// <summary>
    /// Reads only the first color key; the setter reuses one Gradient object rather than allocating
    /// per tween frame.
    /// </summary>
    Color LineColor {
      get => lineRenderer.colorGradient.colorKeys[0].color;
      set {
        gradient.SetKeys(
          new[] { new GradientColorKey(value, 0f) },
          lineRenderer.colorGradient.alphaKeys
        );
        lineRenderer.colorGradient = gradient;
      }
    }

    public void Show(bool isInstant = false, bool playSound = true) {
      transform.DOKill();
      if (isInstant) {
        transform.localScale = Vector3.one;
      } else if (transform.localScale == Vector3.one) {
        transform.DOPunchScale(0.1f * Vector3.one, 0.5f, vibrato: 10, elasticity: 1f);
      } else {
        transform.DOScale(1f, 0.5f).SetEase(Ease.OutBack);
        if (!isVisible & playSound) {
          FMODUnity.RuntimeManager.PlayOneShot(sfxAdded);
        }
      }
      isVisible = true;
    }

    public void Hide(bool isInstant = false, bool playSound = true) {
      transform.DOKill();
      if (isInstant) {
        // Keeps Z at 1 and collapses only X and Y.
        transform.localScale = new Vector3(0f, 0f, 1f);
      } else {
        transform.DOScale(new Vector3(0, 0, 1f), 0.3f);
        if (isVisible & playSound) {
          FMODUnity.RuntimeManager.PlayOneShot(sfxRemoved);
        }
      }
      isVisible = false;
    }

    public void ColorBase() {
      // The running color tween is killed first, so rapid base and gold switches don't fight.
      colorTween?.KillActive();
      colorTween = DOTween
        .To(setter: c => LineColor = c, getter: () => LineColor, endValue: Colors.Mid, duration: 0.2f);
      colorTween.Play();
    }

    public void ColorGold() {
      colorTween?.KillActive();
      colorTween = DOTween
        .To(setter: c => LineColor = c, getter: () => LineColor, endValue: Colors.Gold, duration: 0.2f);
      colorTween.Play();
    }

    public void ReverseChain() {
      var positions = new Vector3[lineRenderer.positionCount];
      lineRenderer.GetPositions(positions);
      lineRenderer.SetPositions(positions.Reverse().ToArray());
    }
  }
}
