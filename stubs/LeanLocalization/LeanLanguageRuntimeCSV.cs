// Stand-in for Lean Localization's CSV language source: `name,text` lines with CSV quoting, loaded into a language's phrases.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Lean.Localization
{
	public class LeanLanguageRuntimeCSV : MonoBehaviour
	{
		public string Language { get; set; }

		/// <summary>
		/// Adds each `name,text` row to Language's phrases, replacing phrases of the same name. Fields
		/// may be quoted ("a, ""b""" with newlines too); rows without a text are skipped, and further
		/// unquoted commas belong to the text.
		/// </summary>
		public void LoadFromText(string csv)
		{
			if (!LeanLocalization.phrases.TryGetValue(Language, out var byName))
			{
				LeanLocalization.phrases[Language] = byName = new Dictionary<string, string>();
			}
			foreach (var row in Rows(csv))
			{
				var name = row[0].Trim();
				if (row.Count < 2 || name.Length == 0) continue;
				byName[name] = string.Join(",", row.GetRange(1, row.Count - 1));
			}
		}

		static IEnumerable<List<string>> Rows(string csv)
		{
			var row = new List<string>();
			var field = new StringBuilder();
			bool quoted = false;
			for (int i = 0; i < csv.Length; i++)
			{
				char c = csv[i];
				if (quoted)
				{
					if (c != '"') field.Append(c);
					else if (i + 1 < csv.Length && csv[i + 1] == '"') field.Append(csv[++i]);
					else quoted = false;
				}
				else if (c == '"' && field.Length == 0) quoted = true;
				else if (c == ',')
				{
					row.Add(field.ToString());
					field.Clear();
				}
				else if (c == '\n' || c == '\r')
				{
					if (c == '\r' && i + 1 < csv.Length && csv[i + 1] == '\n') i++;
					row.Add(field.ToString());
					field.Clear();
					yield return row;
					row = new List<string>();
				}
				else field.Append(c);
			}
			row.Add(field.ToString());
			yield return row;
		}
	}
}
