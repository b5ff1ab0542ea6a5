// Stands in for I2 Localization (I2.Loc.LocalizationManager): serves the translations of terms from
// the language file the game ships, Resources/I2Languages (a tab-separated table: a header line
// "Key<TAB>English [en]<TAB>..." naming each language and its code, then one line a term).
// The chosen language is kept in PlayerPrefs; at first the device language if the file has it,
// else the file's first language.
using System.Collections.Generic;
using UnityEngine;

namespace I2.Loc
{
	public static class LocalizationManager
	{
		const string PrefsKey = "I2 Language";
		static List<string> names, codes;
		static Dictionary<string, string[]> terms;
		static int current = -1;

		static void Load()
		{
			if (terms != null) return;
			if (names == null) EngineHost.Resetting += () => terms = null; // a reset engine reads the file again
			names = new List<string>(); codes = new List<string>();
			terms = new Dictionary<string, string[]>();
			TextAsset asset = Resources.Load<TextAsset>("I2Languages");
			string[] lines = asset == null ? new string[0] : asset.text.Replace("\r", "").Split('\n');
			for (int i = 0; i < lines.Length; i++)
			{
				if (lines[i].Length == 0) continue;
				string[] cells = lines[i].Split('\t');
				if (names.Count == 0 && i == 0)
				{
					for (int c = 1; c < cells.Length; c++)
					{
						int open = cells[c].IndexOf('[');
						names.Add(open < 0 ? cells[c].Trim() : cells[c].Substring(0, open).Trim());
						codes.Add(open < 0 ? "" : cells[c].Substring(open + 1).TrimEnd(']', ' '));
					}
					continue;
				}
				var texts = new string[names.Count];
				for (int c = 0; c < texts.Length; c++) texts[c] = c + 1 < cells.Length ? cells[c + 1] : "";
				terms[cells[0]] = texts;
			}
			current = codes.IndexOf(PlayerPrefs.GetString(PrefsKey, ""));
			if (current < 0) current = names.IndexOf(Application.systemLanguage.ToString());
			if (current < 0 && names.Count > 0) current = 0;
		}

		public static string CurrentLanguageCode
		{
			get { Load(); return current < 0 ? "" : codes[current]; }
			set { Load(); Select(codes.IndexOf(value)); }
		}

		static void Select(int index)
		{
			if (index < 0) return;
			current = index;
			PlayerPrefs.SetString(PrefsKey, codes[index]);
		}

		/// <summary>The term's text in the current language; null when the file lacks the term.
		/// The right-to-left options do nothing here: no right-to-left language ships.</summary>
		public static string GetTermTranslation(string term, bool FixForRTL = true, int maxLineLengthForRTL = 0)
		{
			Load();
			string[] texts;
			if (term == null || current < 0 || !terms.TryGetValue(term, out texts)) return null;
			return texts[current];
		}
	}
}
