/*
 * Pops a victory message that scales in with an overshoot, holds, drops slightly and snaps back to
 * hidden, while its text fades in and out on the same timeline.
 */
using Goodies;
using DG.Tweening;
using TMPro;
using UnityEngine;

namespace Pawnbarian.Presentation
{
    public class VictoryPopMessage : PopMessage
    {
        [SerializeField] TextMeshProUGUI text;
        Vector3 baseLocalPosition;

        void Awake()
        {
            // Captured once so Reset can return the message to its scene position after the
            // downward move.
            baseLocalPosition = transform.localPosition;
            Reset();
        }

        public override void Pop()
        {
            // Killing running tweens makes a repeated Pop start from the beginning instead of
            // running alongside an earlier sequence.
            transform.DOKill();
            text.DOKill();
            // Timeline: scale-up at 0.75–1.25 s, hold until 2 s, drop at 2–2.5 s, then Reset; the
            // inserted text fades use the same 0.75 and 2 s marks so the text follows the scale.
            DOTween.Sequence()
                .AppendInterval(.75f)
                .Append(transform.DOScale(1f, .5f).SetEase(Ease.OutBack))
                .AppendInterval(.75f)
                .Append(transform.DOLocalMoveY(-.1f, .5f).SetEase(Ease.InBack))
                .AppendCallback(Reset)
                .Insert(.75f, text.DOFade(1f, .5f))
                .Insert(2f, text.DOFade(0f, .5f));
        }

        void Reset()
        {
            // A scale of zero and alpha zero make the message invisible until the next Pop.
            transform.localScale    = Vector3.zero;
            transform.localPosition = baseLocalPosition;
            text.SetAlpha(0f);
        }
    }
}
