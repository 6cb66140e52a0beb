/*
 * Builds the credits text once at Start as TextMeshPro rich text, with localized section titles
 * from AppendTitle followed by names. The translation, thanks and community lists are each sorted
 * alphabetically, wrapped in nobr so an entry never breaks across lines, and joined with commas.
 * Every section after the first three sits inside an 80% size tag.
 */
using System.Linq;
using Lean.Localization;
using TMPro;
using UnityEngine;

namespace Pawnbarian.Menus
{
	public class Credits : MonoBehaviour
	{
		[SerializeField]
		TextMeshProUGUI credits;

		void Start()
		{
			credits.text = BuildCredits();
		}

		string BuildCredits()
		{
			// The shared builder is cleared first because other menus reuse it.
			var sb = Strings.StringBuilder;
			sb.Clear();

			AppendTitle(sb, LeanLocalization.GetTranslationText("Credits/Design_Programming"));
			sb.Append("Tomas 'tk' Halvor");

			sb.Append("<style=\"SmallSpacer\">");

			AppendTitle(sb, LeanLocalization.GetTranslationText("Credits/Art"));
			sb.Append("Lukas Brenner");

			sb.Append("<style=\"SmallSpacer\">");

			AppendTitle(sb, LeanLocalization.GetTranslationText("Credits/Music_Sound"));
			sb.Append("Marcus Feld");

			sb.Append("<style=\"SmallSpacer\">");

			sb.Append("<size=80%>");

			AppendTitle(sb, LeanLocalization.GetTranslationText("Credits/Translation"));

			// The loop appends every entry but the last with a trailing comma, and Last() adds the
			// final one without; Last() throws on an empty array, so each list needs at least one
			// entry.
			var translations = this.translations
				.OrderBy(name => name)
				.Select(name => "<nobr>" + name + "</nobr>")
				.ToArray();

			for (int i = 0; i < translations.Length - 1; i++)
			{
				sb.Append(translations[i]);
				sb.Append(", ");
			}

			sb.Append(translations.Last());

			sb.Append("<style=\"SmallSpacer\">");

			AppendTitle(sb, LeanLocalization.GetTranslationText("Credits/Thanks"));

			var specialThanks = this.specialThanks
				.OrderBy(name => name)
				.Select(name => "<nobr>" + name + "</nobr>")
				.ToArray();

			for (int i = 0; i < specialThanks.Length - 1; i++)
			{
				sb.Append(specialThanks[i]);
				sb.Append(", ");
			}

			sb.Append(specialThanks.Last());

			sb.Append("<style=\"SmallSpacer\">");

			var communities = this.communities
				.OrderBy(name => name)
				.Select(name => "<nobr>" + name + "</nobr>")
				.ToArray();

			for (int i = 0; i < communities.Length - 1; i++)
			{
				sb.Append(communities[i]);
				sb.Append(", ");
			}

			sb.Append(communities.Last());

			sb.Append("<style=\"SmallSpacer\">");
			sb.Append(LeanLocalization.GetTranslationText("Credits/ThanksFeedback"));
			sb.Append("<style=\"SmallSpacer\">");

			AppendTitle(sb, LeanLocalization.GetTranslationText("Credits/Tools"));
			sb.Append("FMOD, Firelight Technologies Pty Ltd");

			sb.Append("</size>");

			return sb.ToString();
		}

		/// <summary>
		/// Titles use the Credits style and end with a line break so the names start on the next
		/// line.
		/// </summary>
		void AppendTitle(System.Text.StringBuilder sb, string title)
		{
			sb.Append("<style=\"Credits\">");
			sb.Append(title);
			sb.Append("</style>");
			sb.AppendLine();
		}

		/// <summary>
		/// These arrays are sorted when the text is built, so their order here does not matter.
		/// </summary>
		string[] specialThanks = new[]
		{
			"Nina Varga",
			"Oliver 'nightowl' Strand",
			"Helena Moor",
			"Viktor Moor",
			"Daniel Rusk",
			"Simon Teller",
			"Felix Arden",
			"Hugo Lind",
			"Adam Crane",
			"Leon Marsh"
		};

		string[] communities = new[]
		{
			"Aggy Daggy",
			"Dev Sewer",
			"Stragan"
		};

		string[] translations = new[]
		{
			"PT-BR: Rafael 'rafito' Costa",
			"FR: Luc Berthier, Paul & Remi Gauthier",
			"SR: Milan Petrov",
			"ZH-CN, ZH-TW: Lumen",
			"ES: Diego Ruiz",
			"SV: Anders Lund Berg",
			"JP: Nina Varga, Kirari",
			"IT: Marco Ferri",
			"RU: frost77",
			"DA: Niels Holm",
			"KO: Park Sunwoo",
			"HU: Pixel_404, Gabor Toth",
			"BG: Stefan Ivanov",
			"PL: Tomas Halvor, Nina Varga",
			"FI: Pikkukettu"
		};
	}
}
