/*
 * Makes a light flicker by looping a short alpha fade forever and, after each pass, retargeting it
 * to an alpha drawn at random from a fixed table. The running tween lives in a field exposed
 * through the base class's Tween property.
 */
using DG.Tweening;
using Goodies;
using UnityEngine;
using UnityEngine.UI;

namespace Pawnbarian.Menus
{
    public class FireLightSequence : DungeonLightSequence
    {
        Tweener _tween;
        protected override Tweener Tween { get => _tween; set => _tween = value; }

        float[] values = { 0.38f, 1.13f, 1.01f, 1.12f, 0.71f, 1.34f, 1.09f, 0.56f, 0.87f, 0.78f, 1.14f, 1.06f, 0.28f, 1.49f, 0.25f, 0.78f, 0.83f, 0.85f, 1.02f, 1.55f, 0.45f, 0.74f, 0.45f, 1.29f, 1.16f, 0.76f, 0.07f, 0.58f, 0.94f, 1.10f, 0.55f, 1.07f, 0.42f, 0.71f, 0.55f, 0.9f, 0.01f, 0.68f, 0.72f, 0.42f, 1.04f, 0.92f, 0.5f, 0.99f, 0.68f, 1.36f, 0.76f, 0.81f, 0.65f, 0.63f, 0.56f, 0.8f, 1.01f, 0.95f, 0.77f, 0.31f, 0.67f, 1.15f, 1.12f, 0.83f, 0.93f, 0.27f, 0.9f, 0.51f, 0.8f, 0.63f, 0.46f, 1.37f, 0.7f, 0.74f, 0.75f, 0.15f, 1.34f, 0.74f, 0.5f, 1.04f, 0.7f, 0.69f, 0.64f, 1.28f, 0.29f, 0.76f, 1.02f, 1.03f, 1.06f, 0.77f, 0.33f, 0.99f, 0.87f, 1.04f, 1.35f, 1.16f, 1.5f, 0.57f, 0.35f, 0.96f, 0.72f, 0.8f, 1.04f, 1.22f };
        protected override void OnEnable()
        {
            // The first target alpha is Random.value; SetLoops(-1) repeats the 0.3 s fade without
            // end, and OnStepComplete fires after each pass.
            Tween = light.DOFade(Random.value, 0.3f).SetLoops(-1).OnStepComplete(() =>
            {
                // The new end colour is white with the drawn alpha, so later passes move between
                // table values.
                Tween.ChangeEndValue(new Color(1, 1, 1, values.RandomElement()));
            });
        }
    }
}
