/*
 * Loops a white light's fade to zero over two seconds without end, easing in and out, and after
 * each loop gives the tween a random speed from 0.2 to 3 times normal.
 */
using DG.Tweening;
using UnityEngine;

namespace Pawnbarian.Menus
{
    public class ThunderLightSequence : DungeonLightSequence
    {
        Tweener _tween;
        protected override Tweener Tween
        { 
            get => _tween;
            set => _tween = value;
        }

        protected override void OnEnable()
        {
            light.color = Color.white;

            Tween = light.DOFade(0f, 2f).SetEase(Ease.InOutSine).SetLoops(-1).OnStepComplete(() => 
            {
                _tween.timeScale = Random.Range(.2f, 3f);
            });
        }
    }
}
