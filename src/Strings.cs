using Pawnbarian.Core;
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;

namespace Pawnbarian
{
	public static class Strings
	{
		/// <summary>
		/// Names compared against the language name passed in; only these three drop spaces.
		/// </summary>
		private static HashSet<string> languagesWithoutSpaces = new HashSet<string> { "简体中文", "繁體中文", "日本語" };
		private static bool usesSpaces = true;
		/// <summary>
		/// Must be called on language change; until then spaces are assumed.
		/// </summary>
		public static void ToggleSpacesForLanguage(string languageName) => usesSpaces = !languagesWithoutSpaces.Contains(languageName);
		/// <summary>
		/// " " or ""?
		/// </summary>
		public static string SpaceIfApplicable => usesSpaces ? " " : "";
		/// <summary>
		/// " - " or "－" (Fullwidth, doesn't get interpreted as a minus sign).
		/// </summary>
		public static string AppropriateDash => usesSpaces ? " - " : "－";

		/// <summary>
		/// Each icon starts with a zero-width space so text can wrap before the sprite even without
		/// spaces.
		/// </summary>
		private static readonly Dictionary<Upgrade, string> inlineIconByUpgrade = new Dictionary<Upgrade, string>
		{
			{ Upgrade.Cantrip,				"<zwsp><sprite=\"upgrades\" name=\"cantrip\">" },
			{ Upgrade.Shield,			    "<zwsp><sprite=\"upgrades\" name=\"shield\">" },
			{ Upgrade.DiagonalSplash,		"<zwsp><sprite=\"upgrades\" name=\"splash-diagonal\">" },
			{ Upgrade.OrthogonalSplash,		"<zwsp><sprite=\"upgrades\" name=\"splash-orthogonal\">" },
			{ Upgrade.Purify,				"<zwsp><sprite=\"upgrades\" name=\"purify\">" },
		};
		public static Dictionary<Upgrade, string> InlineIconByUpgrade => inlineIconByUpgrade;

		/// <summary>
		/// Two shared buffers avoid allocations; the outer one and the nested one must never be the
		/// same call's work, or one would overwrite the other.
		/// </summary>
		private static readonly StringBuilder stringBuilder = new StringBuilder();
		private static readonly StringBuilder nestedStringBuilder = new StringBuilder();
		/// <summary>
		/// Do not pass this to functions down the line. Only <c>NestedStringBuilder</c> can be passed.
		/// Avoid having multiple functions operate with <c>StringBuilder</c>.
		/// </summary>
		public static StringBuilder StringBuilder => stringBuilder;
		/// <summary>
		/// Please ensure that this is only ever used once at a time.
		/// <br/>
		/// Threads might bring issues, so just <c>lock</c> around it if things get wonky.
		/// <br/>
		/// You may call functions with <c>StringBuilder</c>, but do not pass this down with you.
		/// </summary>
		public static StringBuilder NestedStringBuilder => nestedStringBuilder;
	}
}
