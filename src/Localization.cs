using Lean.Localization;

namespace Pawnbarian
{
    public static class Localization
    {
        /// <summary>
        /// The current language's text for this key, as LeanLocalization.GetTranslationText gives it.
        /// </summary>
        public static string Localized(this string key) => LeanLocalization.GetTranslationText(key);
    }
}
