/*
 * Drives a looping flicker on the inherited light. When enabled, it resets the light to opaque
 * white, then fades its alpha to half and back forever. After each half-cycle it picks a new
 * random speed for the tween. The tween is kept in the overridden Tween property.
 */
using DG.Tweening;
using UnityEngine;

namespace Pawnbarian.Menus
{
    public class BlightLightSequence : DungeonLightSequence
    {
        float[] values =
        {
            0.38f, 1.13f, 1.01f, 1.12f, 
            0.71f, 1.34f, 1.09f, 0.56f,
            0.87f, 0.78f, 1.14f, 1.06f,
            0.28f, 1.49f, 0.25f, 0.78f,

            0.83f, 0.85f, 1.02f, 1.55f,
            0.45f, 0.74f, 0.45f, 1.29f,
            1.16f, 0.76f, 0.07f, 0.58f,
            0.94f, 1.1f , 0.55f, 1.07f,

            0.42f, 0.71f, 0.55f, 0.90f,
            0.01f, 0.68f, 0.72f, 0.42f,
            1.04f, 0.92f, 0.5f, 0.99f,
            0.68f, 1.36f, 0.76f, 0.81f,

            0.65f, 0.63f, 0.56f, 0.8f,
            1.01f, 0.95f, 0.77f, 0.31f,
            0.67f, 1.15f, 1.12f, 0.83f,
            0.93f, 0.27f, 0.9f , 0.51f,

            0.8f , 0.63f, 0.46f, 1.37f,
            0.7f , 0.74f, 0.75f, 0.15f,
            1.34f, 0.74f, 0.5f , 1.04f,
            0.7f , 0.69f, 0.64f, 1.28f,

            0.29f, 0.76f, 1.02f, 1.03f,
            1.06f, 0.77f, 0.33f, 0.99f,
            0.87f, 1.04f, 1.35f, 1.16f,
            1.5f , 0.57f, 0.35f, 0.96f,

            0.72f, 0.8f, 1.04f, 1.22f
        };
        
        protected override Tweener Tween { get; set; }
        
        protected override void OnEnable()
        {
            // Full-alpha white is the starting point, so every fade runs between alpha 1 and 0.5.
            light.color = Color.white;
            
            // Loops of -1 repeat without end, and Yoyo plays the fade forward and then back, so
            // one step is one second in one direction at normal speed.
            Tween = light.DOFade(.5f, 1f)
                .SetEase(Ease.InOutSine)
                .SetLoops(-1, LoopType.Yoyo)
                .OnStepComplete(() => 
                {
                    // Runs after every step and reads Tween when called, by which time it is
                    // assigned. A timeScale of 0.3 stretches the next one-second fade to about 3.3
                    // seconds, so the rhythm keeps changing.
                    Tween.timeScale = Random.Range(.3f, 1f);
                });
        }
    }
}
