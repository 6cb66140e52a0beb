/*
 * Shows a single tooltip text that fades in over 0.1 s and hides it by fading out before
 * deactivating the object. Show kills any pending hide, so its deactivate callback cannot undo a
 * newer Show.
 */
using DG.Tweening;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Pawnbarian.Presentation
{
    public class TooltipView : MonoBehaviour
    {

        [SerializeField] private TextMeshProUGUI tooltip;
        [SerializeField] private List<CanvasGroup> groupsToHideOnMobile;

        public void Show(string text)
        {
            tooltip.text = text;
            gameObject.SetActive(true);
            tooltip.DOKill();
            tooltip.DOFade(1, .1f);
        }

        public void Hide()
        {
            tooltip.DOKill();
            tooltip.DOFade(0, .1f).OnComplete(() =>
            {
                gameObject.SetActive(false);
            });
        }
    }
}
