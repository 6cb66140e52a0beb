/*
 * Two-step confirmation for a button: the first TryConfirm swaps the label to the click-again text
 * and starts a two-second timeout. A further click before the timeout or a disable invokes
 * targetAction, and EndConfirmation restores the saved translation name and resets the count.
 */
using Lean.Localization;
using UnityEngine;
using UnityEngine.Events;

namespace Pawnbarian.Menus
{
	public class ClickConfirmator : MonoBehaviour
	{
		[SerializeField]
		LeanLocalizedTextMeshProUGUI originalText;

		[SerializeField]
		UnityEvent targetAction;

		string originalTranslationName;
		/// <summary>
		/// With targetClicks 1 the action fires on the second click, when clicks is 1 at the check;
		/// extra clicks before the reset fire it again.
		/// </summary>
		int clicks = 0, targetClicks = 1;
		Coroutine timeoutCoroutine;

		public void TryConfirm()
		{
			if (clicks == 0)
			{
				originalTranslationName = originalText.TranslationName;
				originalText.TranslationName = "Menu/ClickAgain";
				originalText.UpdateLocalization();
				timeoutCoroutine = StartCoroutine(Timeout());
			}
			else if (clicks >= targetClicks)
			{
				targetAction?.Invoke();
			}

			clicks++;
		}

		void EndConfirmation()
		{
			if (clicks == 0)
			{
				return;
			}

			clicks = 0;
			originalText.TranslationName = originalTranslationName;
			originalText.UpdateLocalization();
		}

		System.Collections.IEnumerator Timeout()
		{
			yield return Goodies.CachedWaits.WaitForSeconds(2f);

			EndConfirmation();
		}

		void OnDisable()
		{
			EndConfirmation();
		}
	}
}
