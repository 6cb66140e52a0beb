/*
 * Shows a localized tooltip when its object is hovered, or selected with keyboard or gamepad.
 * Start finds the shared tooltip view and builds the text from two translation keys: id for the
 * title and id plus "Description" for the body.
 */
using Lean.Localization;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Pawnbarian.Presentation
{
    public class InfoView : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        private TooltipView tooltipView;
        [SerializeField] private string id;
        private string descriptionId;
        /// <summary>
        /// When set, the text is rebuilt on every show so it follows the current translations.
        /// Otherwise the text built in Start is reused.
        /// </summary>
        [SerializeField] private bool alwaysRebuild;
        private string text;

        private void Start()
        {
            Views views = FindObjectOfType<Views>();
            tooltipView = views.tooltipView;
            descriptionId = id + "Description";
            BuildTooltip();
        }

        private void BuildTooltip()
        {
            string title = LeanLocalization.GetTranslationText(id);
            string description = LeanLocalization.GetTranslationText(descriptionId);
            // The builder is shared, so it is cleared first and its contents are copied out by
            // ToString.
            var sb = Strings.StringBuilder;
            sb.Clear();
            sb.Append("<style=\"H1\">");
            sb.Append(title);
            sb.AppendLine("</style>");
            sb.Append(description);
            text = sb.ToString();
        }

        public void OnSelect(BaseEventData eventData)
        {
            // Selection reuses the pointer handlers, which never read the event data, so null is
            // passed.
            OnPointerEnter(null);
        }

        public void OnDeselect(BaseEventData eventData)
        {
            OnPointerExit(null);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (alwaysRebuild)
                BuildTooltip();
            
            tooltipView.Show(text);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            tooltipView.Hide();
        }
    }
}
