/*
 * Pooled stat icon. It pops in from zero scale to the icon's authored scale. On pop out it
 * shrinks, hides itself and pushes itself back to Pool as soon as the shrink ends.
 */
using DG.Tweening;
using Goodies;
using UnityEngine;
using UnityEngine.UI;

namespace Pawnbarian.Presentation
{
	public class StatView : MonoBehaviour
	{
		[SerializeField] protected Image icon;
		public StatViewPool Pool { get; set; }
		protected Vector3 baseScale;

		private void Awake()
		{
			baseScale = icon.transform.localScale;
		}

		public void PopIn()
		{
			gameObject.SetActive(true);
			
			var iconTransform = icon.transform;
			// Kills a running pop out without completing it, so that pop out cannot return a view
			// that is being shown again.
			iconTransform.DOKill(false);
			iconTransform.localScale = Vector3.zero;
			iconTransform.DOScale(this.baseScale, 0.5f).SetEase(Ease.OutBack);
		}

		public void PopOut()
		{
			var iconTransform = icon.transform;
			iconTransform.DOKill(false);
			iconTransform.DOScale(0f, 0.5f).SetEase(Ease.InBack).OnComplete(() =>
			{
				gameObject.SetActive(false);
				Pool.Push(this);
			});
		}
	}
}
