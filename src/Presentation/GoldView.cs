/*
 * Animates a gold loot piece shrinking into the loot bar's gold counter, with sparkles while it is
 * shown and a sound on arrival.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using FMODUnity;
using Goodies;
using TMPro;
using UnityEngine;

namespace Pawnbarian.Presentation
{
	public class GoldView : LootPieceView
	{
		[SerializeField] private ParticleSystem sparkles = null;

		Guid sfxGold = new Guid("{25dff6ef-01a2-4600-be78-3abbbe292eec}");

		private void OnEnable()
		{
			// Restarting on enable covers pooled pieces that are reactivated.
			sparkles.Play();
		}

		public override IEnumerator Gather(LootBarView lootBarView)
		{
			Vector3 targetPosition = lootBarView.GoldCount.transform.position;

			transform.DOScale(0, 0.4f).SetEase(Ease.InBack);
			sparkles.Emit(2);
			// Two final sparks, then emission stops while the existing particles finish.
			sparkles.Stop(true, ParticleSystemStopBehavior.StopEmitting);
			// Shrink and move run together for 0.4 s; Gather waits for the move, whose completion
			// plays the sound and starts the delayed cleanup.
			yield return transform.DOMove(targetPosition, 0.4f).SetEase(Ease.InBack).OnComplete(() => {
				RuntimeManager.PlayOneShot(sfxGold);
				StartCoroutine(DelayedCleanUp());
			}).WaitForCompletion();
		}
	}
}
