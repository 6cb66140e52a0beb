/*
 * Cross-fades between two icons as the EventSystem selects and deselects this element, showing
 * selectedIcon only while it is selected.
 */
using DG.Tweening;
using Goodies;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Pawnbarian.Presentation
{
	public class GamepadHintSwitcher : MonoBehaviour, ISelectHandler, IDeselectHandler
	{
		[SerializeField] private Image defaultIcon = null;
		[SerializeField] private Image selectedIcon = null;
		float fadeTime = 0.1f;

		public void OnSelect(BaseEventData eventData)
		{
			// DOKill first, so a fast select then deselect leaves no competing 0.1 s fades.
			defaultIcon.DOKill();
			defaultIcon.DOFade(0, fadeTime);

			selectedIcon.DOKill();
			selectedIcon.DOFade(1, fadeTime);
		}

		public void OnDeselect(BaseEventData eventData)
		{
			defaultIcon.DOKill();
			defaultIcon.DOFade(1, fadeTime);

			selectedIcon.DOKill();
			selectedIcon.DOFade(0, fadeTime);
		}
	}
}
