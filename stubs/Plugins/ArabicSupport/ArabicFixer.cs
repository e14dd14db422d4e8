// Stand-in for the ArabicSupport plugin's ArabicFixer (shapes Arabic text for an engine that draws it
// left to right). Own code, from the Unicode Arabic joining types and the Arabic Presentation Forms-B block.
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace ArabicSupport
{
	public static class ArabicFixer
	{
		// Base letter, its first form in Arabic Presentation Forms-B, and how many forms follow in the
		// order isolated, final, initial, medial: 1 non-joining, 2 joins the letter before only, 4 both sides.
		static readonly int[] Letters =
		{
			0x0621, 0xFE80, 1,
			0x0622, 0xFE81, 2,
			0x0623, 0xFE83, 2,
			0x0624, 0xFE85, 2,
			0x0625, 0xFE87, 2,
			0x0626, 0xFE89, 4,
			0x0627, 0xFE8D, 2,
			0x0628, 0xFE8F, 4,
			0x0629, 0xFE93, 2,
			0x062A, 0xFE95, 4,
			0x062B, 0xFE99, 4,
			0x062C, 0xFE9D, 4,
			0x062D, 0xFEA1, 4,
			0x062E, 0xFEA5, 4,
			0x062F, 0xFEA9, 2,
			0x0630, 0xFEAB, 2,
			0x0631, 0xFEAD, 2,
			0x0632, 0xFEAF, 2,
			0x0633, 0xFEB1, 4,
			0x0634, 0xFEB5, 4,
			0x0635, 0xFEB9, 4,
			0x0636, 0xFEBD, 4,
			0x0637, 0xFEC1, 4,
			0x0638, 0xFEC5, 4,
			0x0639, 0xFEC9, 4,
			0x063A, 0xFECD, 4,
			0x0641, 0xFED1, 4,
			0x0642, 0xFED5, 4,
			0x0643, 0xFED9, 4,
			0x0644, 0xFEDD, 4,
			0x0645, 0xFEE1, 4,
			0x0646, 0xFEE5, 4,
			0x0647, 0xFEE9, 4,
			0x0648, 0xFEED, 2,
			0x0649, 0xFEEF, 2,
			0x064A, 0xFEF1, 4,
		};

		const char Lam = '\u0644';
		const char Tatweel = '\u0640';

		// Alef variants after lam, and the isolated form of their lam-alef ligature (final form follows it).
		static readonly Dictionary<char, char> LamAlef = new Dictionary<char, char>
		{
			{ '\u0622', '\uFEF5' },
			{ '\u0623', '\uFEF7' },
			{ '\u0625', '\uFEF9' },
			{ '\u0627', '\uFEFB' },
		};

		static readonly Dictionary<char, int> FirstForm = new Dictionary<char, int>();
		static readonly Dictionary<char, int> FormCount = new Dictionary<char, int>();

		static ArabicFixer()
		{
			for (int i = 0; i < Letters.Length; i += 3)
			{
				FirstForm[(char)Letters[i]] = Letters[i + 1];
				FormCount[(char)Letters[i]] = Letters[i + 2];
			}
		}

		public static string Fix(string str, bool showTashkeel, bool useHinduNumbers)
		{
			string[] lines = str.Split('\n');
			for (int i = 0; i < lines.Length; i++)
			{
				lines[i] = ToDisplayOrder(Shape(Prepare(lines[i], showTashkeel, useHinduNumbers)));
			}
			return string.Join("\n", lines);
		}

		static string Prepare(string line, bool showTashkeel, bool useHinduNumbers)
		{
			var sb = new StringBuilder(line.Length);
			foreach (char c in line)
			{
				if (!showTashkeel && IsTashkeel(c))
				{
					continue;
				}
				sb.Append(useHinduNumbers && c >= '0' && c <= '9' ? (char)('\u0660' + (c - '0')) : c);
			}
			return sb.ToString();
		}

		static string Shape(string s)
		{
			var sb = new StringBuilder(s.Length);
			for (int i = 0; i < s.Length; i++)
			{
				char c = s[i];
				if (!FirstForm.ContainsKey(c))
				{
					sb.Append(c);
					continue;
				}
				int prev = i - 1;
				while (prev >= 0 && IsTashkeel(s[prev]))
				{
					prev--;
				}
				int next = i + 1;
				while (next < s.Length && IsTashkeel(s[next]))
				{
					next++;
				}
				bool joinsPrev = FormCount[c] > 1 && prev >= 0 && JoinsNext(s[prev]);
				char ligature;
				if (c == Lam && next < s.Length && LamAlef.TryGetValue(s[next], out ligature))
				{
					sb.Append(joinsPrev ? (char)(ligature + 1) : ligature);
					sb.Append(s, i + 1, next - i - 1);
					i = next;
					continue;
				}
				bool joinsNext = FormCount[c] == 4 && next < s.Length && JoinsPrev(s[next]);
				int form = joinsPrev ? (joinsNext ? 3 : 1) : (joinsNext ? 2 : 0);
				sb.Append((char)(FirstForm[c] + form));
			}
			return sb.ToString();
		}

		static bool JoinsNext(char c)
		{
			return c == Tatweel || (FormCount.ContainsKey(c) && FormCount[c] == 4);
		}

		static bool JoinsPrev(char c)
		{
			return c == Tatweel || (FormCount.ContainsKey(c) && FormCount[c] > 1);
		}

		static bool IsTashkeel(char c)
		{
			return (c >= '\u0610' && c <= '\u061A') || (c >= '\u064B' && c <= '\u065F') || c == '\u0670';
		}

		// The line is right to left: its units are reversed, except that a run of left-to-right text
		// (Latin words, digits, and the spaces and signs between them) keeps its order; a letter keeps
		// its marks after it, and brackets are mirrored.
		static string ToDisplayOrder(string s)
		{
			var units = new List<string>();
			int i = 0;
			while (i < s.Length)
			{
				int start = i;
				if (IsLtr(s[i]))
				{
					int end = i + 1;
					for (int j = i + 1; j < s.Length && !IsRtl(s[j]); j++)
					{
						if (IsLtr(s[j]) || (end == j && IsMark(s[j])))
						{
							end = j + 1;
						}
					}
					i = end;
					units.Add(s.Substring(start, end - start));
					continue;
				}
				i++;
				while (i < s.Length && IsMark(s[i]))
				{
					i++;
				}
				units.Add(i - start == 1 ? Mirror(s[start]) : s.Substring(start, i - start));
			}
			units.Reverse();
			return string.Concat(units);
		}

		static bool IsRtl(char c)
		{
			bool digit = (c >= '\u0660' && c <= '\u0669') || (c >= '\u06F0' && c <= '\u06F9');
			return (c >= '\u0600' && c <= '\u06FF' && !digit) || (c >= '\uFB50' && c <= '\uFDFF') || (c >= '\uFE70' && c <= '\uFEFF');
		}

		static bool IsLtr(char c)
		{
			return char.IsLetterOrDigit(c) && !IsRtl(c);
		}

		static bool IsMark(char c)
		{
			return char.GetUnicodeCategory(c) == UnicodeCategory.NonSpacingMark;
		}

		static string Mirror(char c)
		{
			int k = "()[]{}<>«»".IndexOf(c);
			return k < 0 ? c.ToString() : "()[]{}<>«»"[k ^ 1].ToString();
		}
	}
}
