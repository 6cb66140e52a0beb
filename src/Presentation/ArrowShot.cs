/*
 * Animates an enemy's arrow attack: spawns an arrow on the enemy's tile, plays its sound, jolts
 * the enemy's view along the direction, and arcs the arrow to the player's tile, resuming the
 * caller once it lands.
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
	public class ArrowShot : AttackFx
	{
		public GameObject arrowPrefab;

		public override IEnumerator Play(Views views, Enemy self, Player player, Vector3 direction)
		{
			var from = views.boardView.ViewsByTile[self.Tile].transform.position;
			var to = views.boardView.ViewsByTile[player.Tile].transform.position;

			var arrow = Instantiate(arrowPrefab, views.boardEffectsParent).transform;
			arrow.position = from;
			RuntimeManager.PlayOneShot(sfxArrow);
			views.boardView.ViewsByUnit[self].transform.DOPunchPosition(20f * direction, 0.15f);
			yield return arrow.DOJump(to, 2f, 1, 0.2f).SetEase(Ease.Linear).OnComplete(() =>
			{
				// The landed arrow stays visible for three more seconds before it is destroyed.
				Destroy(arrow.gameObject, 3f);
			}).WaitForCompletion();
		}

		private Guid sfxArrow = new Guid("{7fb13f20-3220-41e3-be67-52c7de55b16c}");
	}
}
