// Stand-in for the panorama web-client SDK: the WKT layers the client is given (StandinLayer), and
// a reader counting their features: MULTIPOINT, MULTILINESTRING, MULTIPOLYGON, with or without Z.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Orbit
{
	/// <summary>Stand-in only: a stored WKT layer, with each text given and its srs.</summary>
	public sealed class StandinLayer
	{
		public string Name { get; internal set; }
		public LegendParameters Legend { get; internal set; }
		public List<string> Wkt { get; } = new List<string>();
		public List<string> Srs { get; } = new List<string>();
		public int FeatureCount { get; internal set; }
		public override string ToString() => Name + " (" + FeatureCount + " feature" + (FeatureCount == 1 ? "" : "s") + ")";
	}

	internal static class WktReader
	{
		private const string Number = @"[-+]?(\d+(\.\d*)?|\.\d+)([eE][-+]?\d+)?";

		/// <summary>The features of a WKT text; FormatException when it does not parse.</summary>
		internal static int CountFeatures(string text)
		{
			Match m = Regex.Match(text ?? "", @"^\s*(MULTIPOINT|MULTILINESTRING|MULTIPOLYGON)\s*(Z?)\s*(.*?)\s*$",
				RegexOptions.IgnoreCase | RegexOptions.Singleline);
			if (!m.Success) throw new FormatException("WKT: MULTIPOINT, MULTILINESTRING or MULTIPOLYGON expected");
			string body = m.Groups[3].Value;
			if (body.ToUpperInvariant() == "EMPTY") return 0;
			string point = Number + (m.Groups[2].Value == "" ? "" : @"\s+" + Number) + @"\s+" + Number;
			string type = m.Groups[1].Value.ToUpperInvariant();
			string feature =
				type == "MULTIPOINT" ? "(" + point + "|" + List(point, 1) + ")" :
				type == "MULTILINESTRING" ? List(point, 2) :
				List(List(point, 4), 1);
			if (!Regex.IsMatch(body, "^" + List(feature, 1) + "$"))
				throw new FormatException("WKT: the " + type + " does not parse");
			// One feature more than the commas between the outer parentheses.
			int count = 1, depth = 0;
			foreach (char c in body)
			{
				if (c == '(') depth++;
				else if (c == ')') depth--;
				else if (c == ',' && depth == 1) count++;
			}
			return count;
		}

		/// <summary>A pattern for "(" item {"," item} ")" with at least min items.</summary>
		private static string List(string item, int min) =>
			@"\(\s*(" + item + @")(\s*,\s*(" + item + ")){" + (min - 1) + @",}\s*\)";
	}
}
