/*
 * Shows the player's berserker charge count on a UI badge for player types with that rule, and
 * pulses the icon whenever the charges change; the badge scales in or out on request. For other
 * player types it stays inactive, and Show and Hide do nothing.
 */
using DG.Tweening;
using Pawnbarian.Core;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Pawnbarian.Presentation
{
	public class BerserkerCounter : MonoBehaviour
	{
		[SerializeField] private Image image;
		[SerializeField] private TextMeshProUGUI counter;

		private Game game;

		const float tweenTime = 0.25f;

		public void Bind(Game game, Views views)
		{
			this.game = game;
			if (!game.Player.Type.HasRule(PlayerRule.BerserkerCharges))
			{
				gameObject.SetActive(false);
				return;
			}

			game.Player.ChangedCharges += OnChangedCharges;
		}

		private void OnChangedCharges()
		{
			counter.text = game.Player.Charges.ToString();

			const float from = 1;
			const float to = 1.2f;
			var range = to - from;
			// With from 1 and to 1.2, change is (0.2, -0.1, 0): x widens while y squashes, and the
			// two yoyo loops bring the scale back to where it started.
			Vector3 change = new Vector3(range, -range / 2, 0);

			image.transform.DOBlendableScaleBy(change, 0.15f).SetEase(Ease.InOutQuad).SetLoops(2, LoopType.Yoyo);
		}

		public void Show(bool isInstant)
		{
			if (!game.Player.Type.HasRule(PlayerRule.BerserkerCharges))
				return;

			transform.DOKill();
			if (isInstant)
			{
				transform.localScale = Vector3.one;
				gameObject.SetActive(true);
			}
			else
			{
				gameObject.SetActive(true);
				transform.DOScale(1, 0.2f);
			}
		}

		public void Hide(bool isInstant)
		{
			if (!game.Player.Type.HasRule(PlayerRule.BerserkerCharges))
				return;

			transform.DOKill();
			if (isInstant)
			{
				transform.localScale = Vector3.zero;
				gameObject.SetActive(false);
			}
			else
			{
				transform.DOScale(0, 0.2f).OnComplete(() => gameObject.SetActive(false));
			}
		}
	}
}
