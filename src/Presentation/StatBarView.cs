/*
 * Keeps the player's stat bar in step with the player. Life, shield and move icons each come from
 * their own pool when gained, and shield and move icons pop out when lost. Life icons stay on
 * screen and move between an empty list and a full stack. Bind subscribes every handler and must
 * run before any stat event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Goodies;
using Pawnbarian.Core;
using UnityEngine;

namespace Pawnbarian.Presentation
{
	public class StatBarView : MonoBehaviour
	{
		[SerializeField] private StatViewPool lifeViewPool;
		[SerializeField] private StatViewPool shieldViewPool;
		[SerializeField] private StatViewPool moveViewPool;

		private Stack<StatView> activeMoveIcons = new Stack<StatView>();
		private Stack<StatView> activeShieldIcons = new Stack<StatView>();
		/// <summary>
		/// Empty hearts in refill order. The next heal fills the first one, and a lost heart is
		/// added at the front, so the heart emptied last is refilled first.
		/// </summary>
		private LinkedList<LifeView> emptyLifeIcons = new LinkedList<LifeView>();
		/// <summary>
		/// Filled hearts, with the most recently filled one emptied first. Example: with A, B and C
		/// filled, one loss empties C and the next heal fills C again.
		/// </summary>
		private Stack<LifeView> fullLifeIcons = new Stack<LifeView>();

		private Player player;
		
		private Guid sfxHeal = new Guid("{669d2e25-2d7c-4216-9a76-05d1cb2f3efc}");
		private Guid sfxShield = new Guid("{53924718-4c2f-45d7-920e-cb5554428228}");

		public void Bind(Game game, Views views)
		{
			this.player = game.Player;
			player.GainedEmptyMaxLife += OnGainedEmptyMaxLife;
			player.GainedMaxLife += OnGainedMaxLife;
			player.GainedLife += OnGainedLife;
			player.LostLife += OnLostLife;

			player.GainedShield += OnGainedShield;
			player.LostShield += OnLostShield;
			player.GainedMove += OnGainedMove;

			player.LostMove += OnLostMove;
		}

		void OnGainedEmptyMaxLife()
		{
			LifeView view = lifeViewPool.Pop() as LifeView;
			view.Pool = lifeViewPool;
			view.player = player;
			// An index equal to the number of hearts already held puts the new heart after all
			// existing ones.
			view.transform.SetSiblingIndex(emptyLifeIcons.Count + fullLifeIcons.Count);
			view.SetEmpty();
			
			emptyLifeIcons.AddLast(view);
			
			view.PopIn();
		}

		void OnGainedMaxLife()
		{
			LifeView view = lifeViewPool.Pop() as LifeView;
			view.Pool = lifeViewPool;
			view.player = player;
			view.transform.SetSiblingIndex(emptyLifeIcons.Count + fullLifeIcons.Count);

			// Below full lives, the new heart starts empty and OnGainedLife then fills the first
			// empty heart. At full lives it appears filled straight away.
			if (player.Lives < player.MaxLives)
			{
				view.SetEmpty();

				emptyLifeIcons.AddLast(view);
				
				OnGainedLife();
			}
			else
			{
				view.SetFilled();
				view.GatherBlood();
				fullLifeIcons.Push(view);
			}
			
			view.PopIn();
		}

		void OnGainedLife()
		{
			// Nothing to fill when every heart is already full.
			if (!emptyLifeIcons.Any())
				return;

			LifeView view = emptyLifeIcons.First();
			emptyLifeIcons.RemoveFirst();
			
			view.FadeFilled();
			view.GatherBlood();
			
			fullLifeIcons.Push(view);
			
			FMODUnity.RuntimeManager.PlayOneShot(sfxHeal);
		}

		void OnLostLife()
		{
			if (!fullLifeIcons.Any())
				return;

			
			LifeView view = fullLifeIcons.Pop();
			view.FadeEmpty();

			emptyLifeIcons.AddFirst(view);
		}

		void OnGainedShield(bool withSound)
		{
			StatView view = shieldViewPool.Pop();
			activeShieldIcons.Push(view);
			
			view.PopIn();
			// Pool is set so PopOut can return the view when its shrink ends.
			view.Pool = shieldViewPool;

			// When withSound is false the shield is gained silently.
			if(!withSound)
				return;
			
			FMODUnity.RuntimeManager.PlayOneShot(sfxShield);
		}

		void OnLostShield()
		{
			// Ignores a shield loss when no shield icon is shown.
			if(activeShieldIcons.Count <= 0)
				return;
			
			StatView view = activeShieldIcons.Pop();
			view.PopOut();
		}

		void OnGainedMove()
		{
			StatView view = moveViewPool.Pop();
			activeMoveIcons.Push(view);
			view.PopIn();
			view.Pool = moveViewPool;
		}

		void OnLostMove()
		{
			StatView view = activeMoveIcons.Pop();
			view.PopOut();
		}
	}
}
