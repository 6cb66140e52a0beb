/*
 * Insets a safe-area RectTransform so it stays clear of the screen's top and bottom cutouts, and
 * grows the canvas reference height by the same insets. It recomputes whenever this object's rect
 * dimensions change.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Ensures canvas respect the (dynamic) safe area.
/// </summary>
public class SafeAreaSizer : MonoBehaviour
{
    #region Fields

    [SerializeField] private RectTransform screenRectTransform;
    [SerializeField] private RectTransform safeRectTransform;
    [SerializeField] private CanvasScaler canvasScaler;

    [SerializeField] private Vector2 referenceResolution;

    #endregion

    #region Core

    private void OnRectTransformDimensionsChange()
    {
        // Converts device pixels into canvas units. For example, a screen rect 1920 units tall on
        // a 960-pixel screen gives 2.
        float unitsPerPixel = screenRectTransform.rect.height / Screen.height;

        Rect safeArea = Screen.safeArea;

        Rect scaledSafeArea = new Rect(safeArea.position * unitsPerPixel,
            safeArea.size * unitsPerPixel);

        float bottomUnitsDisabled = scaledSafeArea.y;
        // The top inset is whatever remains above the safe area. For example, a 2400-unit height
        // with a 2200-unit safe area and an 80-unit bottom inset gives 120.
        float topUnitsDisabled = screenRectTransform.rect.height - scaledSafeArea.height -
            bottomUnitsDisabled;

        int xAxisOffsetDiff = 0;

        int topOffsetDiff = 0;

        // Offsets are applied only vertically, so horizontal safe-area insets are ignored.
        safeRectTransform.offsetMax = new Vector2(0, -topUnitsDisabled);
        safeRectTransform.offsetMin = new Vector2(0, bottomUnitsDisabled);

        float width = referenceResolution.x + xAxisOffsetDiff + topOffsetDiff;
        // Both insets raise the reference height, while the two zero offsets leave the width at
        // referenceResolution.x.
        float height = referenceResolution.y + topUnitsDisabled + bottomUnitsDisabled;

        canvasScaler.referenceResolution = new Vector2(width, height);
    }

    #endregion
}
