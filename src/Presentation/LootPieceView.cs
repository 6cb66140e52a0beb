/*
 * Base view for one loot icon. It pops the icon in from zero scale to its authored scale, pops it
 * out again, and after a pause returns the view to its pool. Subclasses supply the Gather
 * coroutine that LootBarView waits on before gaining the piece.
 */
using System.Collections;
using DG.Tweening;
using Goodies;
using UnityEngine;
using UnityEngine.UI;

namespace Pawnbarian.Presentation
{
    public abstract class LootPieceView : MonoBehaviour
    {
        /// <summary>
        /// Icon scale captured in Awake and used as PopIn's target, so the authored scale is kept
        /// across repeated pops.
        /// </summary>
        private Vector3 baseScale;

        public abstract IEnumerator Gather(LootBarView lootBarView);
        [field: SerializeField] public Image Icon { get; private set; }

        public LootViewPool Pool { get; set; }

        private void Awake()
        {
            baseScale = Icon.transform.localScale;
        }

        /// <summary>
        /// Called by LootViewPool on each Pop to clear any root scale or icon fade left from
        /// earlier use.
        /// </summary>
        public void Reset()
        {
            this.transform.localScale = Vector3.one;
            Icon.SetAlpha(1f);
        }
        
        public void PopIn()
        {
            gameObject.SetActive(true);
            
            var iconTransform = Icon.transform;
            // Kills the icon's running tween without completing it, so a pending pop out cannot
            // finish and push this view back to the pool.
            iconTransform.DOKill(false);
            iconTransform.localScale = Vector3.zero;
            iconTransform.DOScale(this.baseScale, 0.5f).SetEase(Ease.OutBack);
        }
        public void PopOut()
        {
            var iconTransform = Icon.transform;
            iconTransform.DOKill(false);
            iconTransform.DOScale(0f, 0.5f).SetEase(Ease.InBack).OnComplete(() =>
            {
                // After a 2 s delay the view is hidden and pushed back to Pool, which the spawner
                // must have set.
                StartCoroutine(DelayedCleanUp());
            });
        }

        protected IEnumerator DelayedCleanUp()
        {
            yield return CachedWaits.WaitForSeconds(2f);
            
            this.gameObject.SetActive(false);
            Pool.Push(this);
        }
    }
}
