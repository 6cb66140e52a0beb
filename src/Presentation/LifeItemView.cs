/*
 * Shop view for a life item that pulses on a random beat while bound. Two seconds after it is
 * damaged, it returns itself to the board's pool. Bind starts the beat and subscribes to damage.
 * DelayedCleanUp deactivates the view, calls Unbind to undo Bind's setup, then pushes the view
 * back to the pool.
 */
using System;
using System.Collections;
using FMODUnity;
using Pawnbarian.Core;
using Goodies;
using UnityEngine;
using DG.Tweening;

namespace Pawnbarian.Presentation
{
    public class LifeItemView : ShopItemView
    {
        private LifeItem lifeItem;
        private Guid sfxUpgrade = new Guid("{f856c78a-59de-4d11-a8a6-94c932550fcc}");
        
        private Coroutine beatCoroutine;
        public void Bind(Views views, LifeItem lifeItem)
        {
            this.lifeItem = lifeItem;
            
            base.Bind(views, lifeItem);
            
            lifeItem.GotDamaged += OnGotDamaged;
            beatCoroutine = StartCoroutine(Beat());
        }

        private IEnumerator Beat()
        {
            while (true)
            {
                // The wait is a random 1.0 to 2.9 s from LifeView.beatDelays, plus one second per
                // life above one. For example, a 1.5 s delay with 3 lives gives 3.5 s.
                yield return new WaitForSeconds(LifeView.beatDelays.RandomElement() + (views.game.Player.Lives - 1f));
                image.transform.DOPunchScale(new Vector3(-0.1f, 0.1f), 1f, 3, 1f);
            }
        }

        private void Unbind(Views views, LifeItem lifeItem)
        {
            lifeItem.GotDamaged -= OnGotDamaged;
            StopCoroutine(beatCoroutine);
            
            base.Unbind(views, lifeItem);
        }

        public override void Represent() => base.Represent();

        protected override void OnGotDamaged(Unit unit, Vector2Int direction)
        {
            base.OnGotDamaged(unit, direction);
            
            StartCoroutine(DelayedCleanUp());
            
            // A zero direction still triggers cleanup but plays no upgrade sound.
            if (direction == Vector2Int.zero)
                return;
            
            RuntimeManager.PlayOneShot(sfxUpgrade);
        }

        private IEnumerator DelayedCleanUp()
        {
            yield return CachedWaits.WaitForSeconds(2);
            
            gameObject.SetActive(false);
            
            Unbind(views, lifeItem);
            boardView.LifeItemViewPool.Push(this);
        }
    }
}
