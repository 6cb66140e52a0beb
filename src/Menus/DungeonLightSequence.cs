/*
 * Base for light effects whose subclasses start a tween on enable, keep it in Tween, and have it
 * killed on disable.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Pawnbarian.Menus
{
	public abstract class DungeonLightSequence : MonoBehaviour
	{
		[SerializeField]
		protected Image light;

		/// <summary>
		/// Subclasses set this in OnEnable so OnDisable can stop it.
		/// </summary>
		protected abstract Tweener Tween { get; set; }

		protected abstract void OnEnable();

		void OnDisable()
		{
			Tween.Kill();
		}
	}
}
