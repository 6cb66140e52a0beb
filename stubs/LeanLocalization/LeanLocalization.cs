// Stand-in for Lean Localization (Lean.Localization): phrases per language, {TOKEN} values, the current language.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Lean.Localization
{
	public class LeanLocalization : MonoBehaviour
	{
		static readonly List<LeanLocalization> instances = new();
		/// <summary>Language, then phrase name, then text.</summary>
		internal static readonly Dictionary<string, Dictionary<string, string>> phrases = new();
		static readonly Dictionary<string, string> tokens = new();

		static LeanLocalization()
		{
			Host.Resetting += () =>
			{
				instances.Clear();
				phrases.Clear();
				tokens.Clear();
				CurrentLanguage = null;
			};
		}

		/// <summary>The enabled LeanLocalization components, in the order they were enabled.</summary>
		public static IReadOnlyList<LeanLocalization> Instances => instances;

		public static string CurrentLanguage { get; private set; }

		void OnEnable() => instances.Add(this);

		void OnDisable() => instances.Remove(this);

		public static void SetCurrentLanguageAll(string language) => CurrentLanguage = language;

		public static void SetToken(string name, string value) => SetToken(name, value, true);

		/// <summary>With <paramref name="allowCreation"/> false, only a token that already exists changes.</summary>
		public static void SetToken(string name, string value, bool allowCreation)
		{
			if (allowCreation || tokens.ContainsKey(name)) tokens[name] = value;
		}

		/// <summary>
		/// The current language's phrase with each {TOKEN} replaced by its value, or the name itself
		/// when the current language has no such phrase.
		/// </summary>
		public static string GetTranslationText(string name)
		{
			if (name == null || CurrentLanguage == null || !phrases.TryGetValue(CurrentLanguage, out var byName) || !byName.TryGetValue(name, out var text))
			{
				return name;
			}
			foreach (var (token, value) in tokens)
			{
				text = text.Replace("{" + token + "}", value);
			}
			return text;
		}
	}

	public class LeanLocalizedTextMeshProUGUI : MonoBehaviour
	{
		public string TranslationName { get; set; }

		/// <summary>Writes the translation of TranslationName to this object's TextMeshProUGUI.</summary>
		public void UpdateLocalization()
		{
			var label = GetComponent<TMPro.TextMeshProUGUI>();
			if (label != null) label.text = LeanLocalization.GetTranslationText(TranslationName);
		}
	}
}
