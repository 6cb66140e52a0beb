/*
 * A fixed palette of named colors given as 0–255 byte values and exposed through read-only
 * properties. TransparentWhite is white with alpha 0, which suits fading something out without a
 * color shift.
 */
using UnityEngine;

namespace Pawnbarian.Presentation {
  public static class Colors  {
    public static Color Dark => dark;
    public static Color Mid => mid;
    public static Color Light => light;
    public static Color White => white;
    public static Color Red => red;
    public static Color Gold => gold;
    public static Color TransparentWhite => transparentWhite;

    static readonly Color dark = new Color32(56, 57, 97, 255);
    static readonly Color mid = new Color32(141, 153, 174, 255);
    static readonly Color light = new Color32(219, 233, 238, 255);
    static readonly Color white = new Color32(255, 255, 255, 255);
    static readonly Color red = new Color32(238, 66, 102, 255);
    static readonly Color gold = new Color32(255, 181, 63, 255);
    static readonly Color transparentWhite = new Color32(255, 255, 255, 0);
  }
}
