// Stand-in support, shared by the host's coordinate-system stand-in and the panorama client's:
// the small EPSG catalog that both use (4326, 3857 and the WGS 84 UTM zones), built from ProjNET's
// own definitions. ProjNET does all the maths.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using ProjNet.CoordinateSystems;
using ProjNet.CoordinateSystems.Transformations;

namespace Standin
{
	internal static class EpsgCatalog
	{
		private static readonly Dictionary<int, CoordinateSystem> systems = new Dictionary<int, CoordinateSystem>();

		/// <summary>The catalog entry for an EPSG code, or null when the catalog has none.</summary>
		internal static CoordinateSystem Get(int code)
		{
			lock (systems)
			{
				if (systems.TryGetValue(code, out CoordinateSystem cs))
					return cs;
				if (code == 4326) cs = GeographicCoordinateSystem.WGS84;
				else if (code == 3857) cs = ProjectedCoordinateSystem.WebMercator;
				else if (code >= 32601 && code <= 32660) cs = ProjectedCoordinateSystem.WGS84_UTM(code - 32600, true);
				else if (code >= 32701 && code <= 32760) cs = ProjectedCoordinateSystem.WGS84_UTM(code - 32700, false);
				if (cs != null)
					systems[code] = cs;
				return cs;
			}
		}

		/// <summary>Parses "n" or "EPSG:n"; -1 when it is neither.</summary>
		internal static int ParseCode(string srs)
		{
			if (string.IsNullOrEmpty(srs)) return -1;
			string s = srs.Trim();
			if (s.StartsWith("EPSG:", StringComparison.OrdinalIgnoreCase)) s = s.Substring(5);
			return int.TryParse(s, out int code) ? code : -1;
		}

		/// <summary>The code of a WKT: its outermost AUTHORITY, which is the last one written.</summary>
		internal static int CodeOf(string wkt)
		{
			if (string.IsNullOrEmpty(wkt)) return -1;
			MatchCollection m = Regex.Matches(wkt, "AUTHORITY\\[\\s*\"EPSG\"\\s*,\\s*\"?(\\d+)\"?\\s*\\]", RegexOptions.IgnoreCase);
			return m.Count == 0 ? -1 : int.Parse(m[m.Count - 1].Groups[1].Value);
		}

		internal static string WktOf(int code)
		{
			CoordinateSystem cs = Get(code);
			if (cs == null) throw new ArgumentException("EPSG code not in catalog: " + code);
			return cs.WKT;
		}

		/// <summary>Converts one point from one code to another.</summary>
		internal static double[] Transform(int from, int to, double x, double y, double z)
		{
			if (from == to) return new[] { x, y, z };
			CoordinateSystem a = Get(from), b = Get(to);
			if (a == null || b == null) throw new ArgumentException("EPSG code not in catalog: " + (a == null ? from : to));
			MathTransform t = new CoordinateTransformationFactory().CreateFromCoordinateSystems(a, b).MathTransform;
			double[] r = t.Transform(new[] { x, y });
			return new[] { r[0], r[1], z };
		}
	}
}
