/*
 * Shows the extra-action button only for player types with the ShogunCharges rule. It follows the
 * player's input state to allow clicks, spends charges on click, and fades the charge icons and
 * counter whenever the charge count changes.
 */
using Pawnbarian.Core;
using UnityEngine;
using UnityEngine.UI;
using Goodies;

using DG.Tweening;
using TMPro;

namespace Pawnbarian.Presentation
{
	public class ExtraActionButton : MonoBehaviour
	{
		public BouncyButton Button => button;

		[SerializeField] private BouncyButton button = null;
		[SerializeField] private Image diagonalSplash = null;
		[SerializeField] private Image cardinalSplash = null;
		[SerializeField] private Image cantrip = null;
		[SerializeField] private TextMeshProUGUI counter = null;


		Game game = null;

		const float tweenTime = 0.25f;

		public void Bind(Game game, Views views)
		{
			this.game = game;

			// Without the rule the object is deactivated and nothing is subscribed.
			if (!game.Player.Type.HasRule(PlayerRule.ShogunCharges))
			{
				gameObject.SetActive(false);
				return;
			}

			game.Player.StartedAcceptingInput += () => button.interactable = true;
			game.Player.StoppedAcceptingInput += () => button.interactable = false;
			game.Player.ChangedCharges += OnChangedCharges;

			button.onClick.AddListener(game.Player.ConsumeCharges);
		}

		private void OnChangedCharges()
		{
			diagonalSplash.DOKill();
			// Each icon has a charge threshold: 1 for diagonal, 2 for cardinal, 3 for cantrip. For
			// example, 2 charges show the first two icons and fade out the cantrip.
			diagonalSplash.DOFade(game.Player.Charges < 1 ? 0 : 1, tweenTime);

			cardinalSplash.DOKill();
			cardinalSplash.DOFade(game.Player.Charges < 2 ? 0 : 1, tweenTime);

			cantrip.DOKill();
			cantrip.DOFade(game.Player.Charges < 3 ? 0 : 1, tweenTime);

			counter.text = game.Player.Charges.ToString();

			Vector3 bounce = new Vector3(0.2f, -0.1f, 0);
			// Two yoyo loops scale the counter by (0.2,-0.1,0) and back again, so it ends at its
			// starting scale.
			counter.transform.DOBlendableScaleBy(bounce, 0.15f).SetEase(Ease.InOutQuad).SetLoops(2, LoopType.Yoyo);
		}

		public void Show(bool isInstant)
		{
			// Show and Hide read game, so Bind must run first.
			if (!game.Player.Type.HasRule(PlayerRule.ShogunCharges)) { return; }

			button.Show(isInstant);
		}

		public void Hide(bool isInstant)
		{
			if (!game.Player.Type.HasRule(PlayerRule.ShogunCharges)) { return; }

			button.Hide(isInstant);
		}

	}
}
