/*
 * Drives the board visuals and sounds for one enemy. Bind subscribes to the enemy's events and the
 * hand view's spark hints, and starts particles for traits that are already active; the handlers
 * then tint the sprite, play the attack punch, toggle trait particles and run the death sequence.
 * When the enemy is damaged the view fades, may be flung away, stops its trait effects and unbinds
 * itself. Two seconds later it deactivates and returns to the pool. Unbind must get the same views
 * and enemy that Bind got.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using FMODUnity;
using Pawnbarian.Core;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Goodies;

namespace Pawnbarian.Presentation
{
	public class EnemyView : UnitView
	{

		/// <summary>
		/// Particle effect per trait; traits without an entry get no visual, because every lookup
		/// checks ContainsKey first.
		/// </summary>
		[SerializeField] private ParticleSystemByTrait effectByTrait = null;
		[SerializeField] private ParticleSystem sparkEffect = null;

		/// <summary>
		/// FMOD event GUIDs handed to RuntimeManager.PlayOneShot.
		/// </summary>
		readonly Guid sfxSwipe = new Guid("{9fecf39f-bb2b-4e52-b7a9-c1780d7d7dd8}");
		readonly Guid sfxMove = new Guid("{72da05ae-e5b1-4198-9d5c-422170a0b458}");
		readonly Guid sfxSpark = new Guid("{bb67fce7-ad1c-4e64-9fd1-2265904ea940}");

		Enemy enemy = null;

		public void Bind(Views views, Enemy enemy)
		{
			this.enemy = enemy;

			enemy.GotDamaged += OnGotDamaged;
			enemy.Attacked += OnAttacked;
			enemy.TraitActivated += OnTraitActivated;
			enemy.TraitDeactivated += OnTraitDeactivated;
			enemy.BecameImmune += OnBecameImmune;
			enemy.BecameVulnerable += OnBecameVulnerable;
			enemy.SparkTraitTriggered += OnSparkTraitTriggered;
			views.handView.SparkHintTelegraphed += OnSparkHintTelegraphed;
			views.handView.SparkHintCleared += OnSparkHintCleared;


			// The subscriptions above only catch activations raised from now on, so traits that
			// are already active start their effects here.
			foreach (Trait trait in enemy.AllTraits)
			{
				if (enemy.IsTraitActive(trait) && effectByTrait.ContainsKey(trait))
				{
					effectByTrait[trait].gameObject.SetActive(true);
					effectByTrait[trait].Play();
				}
			}


			base.Bind(views, enemy);
		}

		private void OnSparkHintTelegraphed()
		{
			// Only enemies with cantrip-triggered traits show the spark hint; the others ignore
			// it.
			if (!enemy.HasAnyOnCantripTraits) { return; }

			sparkEffect.Play();
		}

		private void OnSparkHintCleared()
		{
			if (!enemy.HasAnyOnCantripTraits) { return; }

			sparkEffect.Stop();
		}

		/// <summary>
		/// Removes exactly the handlers Bind added, so it must receive the same views and enemy
		/// objects that Bind used.
		/// </summary>
		public void Unbind(Views views, Enemy enemy)
		{
			enemy.GotDamaged -= OnGotDamaged;
			enemy.Attacked -= OnAttacked;
			enemy.TraitActivated -= OnTraitActivated;
			enemy.TraitDeactivated -= OnTraitDeactivated;
			enemy.BecameImmune -= OnBecameImmune;
			enemy.BecameVulnerable -= OnBecameVulnerable;
			enemy.SparkTraitTriggered -= OnSparkTraitTriggered;
			views.handView.SparkHintTelegraphed -= OnSparkHintTelegraphed;
			views.handView.SparkHintCleared -= OnSparkHintCleared;

			base.Unbind(views, enemy);
		}

		private void OnTraitActivated(Trait trait)
		{
			if (!effectByTrait.ContainsKey(trait)) { return; }

			effectByTrait[trait].gameObject.SetActive(true);
			effectByTrait[trait].Play();
		}

		private void OnTraitDeactivated(Trait trait)
		{
			if (!effectByTrait.ContainsKey(trait)) { return; }

			// Stop halts emission but leaves the GameObject active, so a later OnTraitActivated
			// just plays it again.
			effectByTrait[trait].Stop();
		}

		private void OnBecameVulnerable()
		{
			// Killing the running tween first stops a quick immune and vulnerable flip from having
			// two 0.2 second tweens fight over the image color.
			colorTween?.KillActive();
			colorTween = image.DOColor(Colors.White, 0.2f);
		}

		private void OnBecameImmune()
		{
			colorTween?.KillActive();
			colorTween = image.DOColor(Colors.Gold, 0.2f);
		}

		private void OnAttacked(Player player, float delay)
		{
			// The attack animation starts first so its Coroutine handle can go to GetAttacked
			// along with the attacker's tile position.
			Coroutine fx = StartCoroutine(PlayAttackFx(player, delay));
			player.GetAttacked(enemy.Tile.Position, fx);
		}

		private IEnumerator PlayAttackFx(Player player, float delay)
		{
			// Direction comes from grid positions taken before the delay; for example, an enemy at
			// (2,3) and a player at (2,5) give (0,2,0), normalized to (0,1,0).
			Vector2Int playerPosition = player.Tile.Position;
			Vector2Int enemyPosition = enemy.Tile.Position;
			Vector3 direction = new Vector3(playerPosition.x - enemyPosition.x, playerPosition.y - enemyPosition.y, 0f).normalized;
			yield return CachedWaits.WaitForSeconds(delay);

			if(enemy.Type.AttackFx == null)
			{
				RuntimeManager.PlayOneShot(sfxSwipe);

				// Snapping to the tile center and killing earlier tweens keeps repeated punches
				// from drifting off the resting spot.
				transform.position = views.boardView.ViewsByTile[enemy.Tile].transform.position;
				transform.DOKill();
				// Punches 50 units toward the player over 0.3 s; the coroutine resumes once the
				// tween reaches 0.1 s.
				yield return transform.DOPunchPosition(50f * direction, 0.3f).WaitForPosition(0.1f);
			}
			else
			{
				// A custom attack effect replaces the default swipe and sound entirely.
				yield return enemy.Type.AttackFx.Play(views, enemy, player, direction);
			}
		}

		private void OnGotDamaged(Unit unit, Vector2Int direction)
		{
			Vector3 center = views.boardView.ViewsByTile[unit.Tile].transform.position;

			image.DOFade(0f, 0.4f).SetEase(Ease.InSine);
			if (enemy.Type.IsYeetable)
			{
				// Moves the view from the tile center by 1.5 times the hit direction over 0.45 s,
				// at the same time as the fade.
				transform.DOMove(center + 1.5f * direction.ToVector3(), 0.45f).SetEase(Ease.OutCubic);
			}

			foreach (Trait trait in enemy.AllTraits)
			{
				OnTraitDeactivated(trait);
			}
			// Unbinding here stops further enemy and hint events from reaching a dying view.
			Unbind(views, enemy);
			// The 2 second wait lets the 0.4 s fade and the 0.45 s fling finish before the view is
			// recycled.
			StartCoroutine(DelayedCleanUp());


			// The splat sound is optional; a blank or whitespace path skips it.
			if (!string.IsNullOrWhiteSpace(enemy.Type.sfxSplat))
			{
				RuntimeManager.PlayOneShot(enemy.Type.sfxSplat);
			}
		}

		public void Represent()
		{
			// The image is disabled when the type has no sprite.
			image.enabled = enemy.Type.Sprite != null;
			image.sprite = enemy.Type.Sprite;
		}

		protected override void OnPlaced(Tile tile)
		{
			base.OnPlaced(tile);

			// Being the first sibling makes the enemy draw beneath later UI siblings on the tile
			// layer.
			transform.SetAsFirstSibling();

		}

		protected override void OnMoved(Tile tile)
		{
			base.OnMoved(tile);

			transform.SetAsFirstSibling();


			RuntimeManager.PlayOneShot(sfxMove);
		}

		private void OnSparkTraitTriggered()
		{
			// A burst of 4 sparks, separate from the looping hint effect.
			sparkEffect.Emit(4);
			RuntimeManager.PlayOneShot(sfxSpark);
		}

		private IEnumerator DelayedCleanUp()
		{
			yield return CachedWaits.WaitForSeconds(2f);

			gameObject.SetActive(false);
			// Deactivating before the push means a reused instance starts out hidden.
			boardView.EnemyViewPool.Push(this);
		}
	}
}
