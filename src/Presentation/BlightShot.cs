/*
 * Animates an enemy's blight attack the same way as the arrow shot, but with a blight ball, its
 * own sound and a slower 0.3-second arc; the caller waits until the ball reaches the player's
 * tile.
 */
using System;
using System.Collections;
using UnityEngine;
using Pawnbarian.Core;
using DG.Tweening;
using FMODUnity;
using System.Collections.Generic;

#pragma warning disable CS4014

namespace Pawnbarian.Presentation
{
	public class BlightShot : AttackFx
	{
		public GameObject blightBallPrefab;

		public override IEnumerator Play(Views views, Enemy self, Player player, Vector3 direction)
		{
			var from = views.boardView.ViewsByTile[self.Tile].transform.position;
			var to = views.boardView.ViewsByTile[player.Tile].transform.position;

			var blightBall = Instantiate(blightBallPrefab, views.boardEffectsParent).transform;
			blightBall.position = from;
			RuntimeManager.PlayOneShot(sfxBlight);
			views.boardView.ViewsByUnit[self].transform.DOPunchPosition(20f * direction, 0.15f);
			yield return blightBall.DOJump(to, 2f, 1, 0.3f).SetEase(Ease.Linear).OnComplete(() =>
			{
				// After landing, the ball lingers for three seconds and is then destroyed.
				Destroy(blightBall.gameObject, 3f);
			}).WaitForCompletion();
		}

		private Guid sfxBlight = new Guid("{e2e0cbbc-3efe-4d78-8c1b-d2a1882ee6d7}");
	}
}
