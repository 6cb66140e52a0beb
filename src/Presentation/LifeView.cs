/*
 * Draws one life icon that pulses while filled. It switches between red and dark either at once or
 * over a 0.2 s fade. The beat loop starts in Start and runs for the object's lifetime. Because it
 * reads player.Lives before each wait, player must be assigned before Start.
 */
using System;
using System.Collections;
using System.Linq;
using Goodies;
using Pawnbarian.Core;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace Pawnbarian.Presentation
{
    public class LifeView : StatView
    {
        [SerializeField] private ParticleSystem gatherEffect;
        private bool isFilled;
        /// <summary>
        /// Range(10, 20) yields 10 to 29, so the delays run from 1.0 to 2.9 s in 0.1 s steps.
        /// LifeItemView shares this table.
        /// </summary>
        public static float[] beatDelays = Enumerable.Range(10, 20).Select(value => value * 0.1f).ToArray(); 
        public Player player;

        private void Start()
        {
            StartCoroutine(Beat());
        }

        private IEnumerator Beat()
        {
            while (true)
            {
                yield return CachedWaits.WaitForSeconds(beatDelays.RandomElement() + (player.Lives - 1f));
                if (isFilled)
                    icon.transform.DOPunchScale(new Vector3(-0.05f, 0.05f), 1f, 3, 1f);
            }
        }

        public void SetEmpty()
        {
            isFilled = false;
            icon.color = Colors.Dark;
        }
        
        public void SetFilled()
        {
            isFilled = true;
            icon.color = Colors.Red;
        }

        public void FadeFilled()
        {
            isFilled = true;
            // Killing a running colour tween stops an earlier fade from finishing over this one.
            icon.DOKill();
            icon.DOColor(Colors.Red, 0.2f);
        }

        public void FadeEmpty()
        {
            isFilled = false;
            icon.DOKill();
            icon.DOColor(Colors.Dark, 0.2f);
        }

        public void GatherBlood()
        {
            gatherEffect.Emit(20);
        }
    }
}
