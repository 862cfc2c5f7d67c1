// Stand-in for the panorama server: reads a publication file from the "server" folder (a folder of
// files on this machine; the stand-in reaches no network server).
//
// Publication file format: <server folder>/<publication name>.pub, plain UTF-8 text, one record a
// line, fields separated by '|', numbers with '.' as decimal point. Blank lines and lines starting
// with '#' are ignored. Records:
//   crs|<EPSG code>                        exactly one; the CRS of every coordinate in the file
//   label|<project label>|<R.G.B>          one or more, e.g. label|Street 2026|255.128.0
//   photo|<source/name>|<x>|<y>|<z>        a photo
//   coverage|<label>|<path>[|<path>...]    the covered area of a label: each path is
//                                          "x y z;x y z;..." with at least two points
// The publication's name is the file name without ".pub".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Orbit
{
	/// <summary>A publication as read; photos and coverages are in its CRS.</summary>
	internal class Publication
	{
		internal string Name;
		internal int Crs = -1;
		internal readonly Dictionary<string, string> Labels = new Dictionary<string, string>();
		internal readonly List<PanoramaPhoto> Photos = new List<PanoramaPhoto>();
		internal readonly List<PanoramaCoverage> Coverages = new List<PanoramaCoverage>();

		/// <summary>Reads a publication file; throws FormatException naming the line at fault.</summary>
		internal static Publication Read(string path)
		{
			var pub = new Publication { Name = Path.GetFileNameWithoutExtension(path) };
			string[] lines = File.ReadAllLines(path);
			for (int i = 0; i < lines.Length; i++)
			{
				string line = lines[i].Trim();
				if (line.Length == 0 || line.StartsWith("#")) continue;
				string[] f = line.Split('|').Select(s => s.Trim()).ToArray();
				try
				{
					switch (f[0].ToLowerInvariant())
					{
						case "crs":
							pub.Crs = OrbitWebClient.KnownCode(f[1]);
							break;
						case "label":
							pub.Labels[f[1]] = f[2];
							break;
						case "photo":
							pub.Photos.Add(new PanoramaPhoto { PhotoId = f[1], Location = Point(f[2] + " " + f[3] + " " + f[4]) });
							break;
						case "coverage":
							var paths = f.Skip(2).Select(path => path.Split(';').Select(Point).ToList()).ToList();
							if (paths.Count == 0 || paths.Any(points => points.Count < 2))
								throw new FormatException("a coverage needs paths of two points or more");
							pub.Coverages.Add(new PanoramaCoverage { LabelName = f[1], Paths = paths });
							break;
						default:
							throw new FormatException("unknown record '" + f[0] + "'");
					}
				}
				catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException)
				{
					throw new FormatException(Path.GetFileName(path) + " line " + (i + 1) + ": " + e.Message);
				}
			}
			if (pub.Crs < 0) throw new FormatException(Path.GetFileName(path) + ": no crs record");
			if (pub.Labels.Count == 0) throw new FormatException(Path.GetFileName(path) + ": no label record");
			return pub;
		}

		private static Coordinate Point(string s)
		{
			double[] c = s.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries)
				.Select(n => double.Parse(n, NumberStyles.Float, CultureInfo.InvariantCulture)).ToArray();
			if (c.Length != 3) throw new FormatException("a point is 'x y z'");
			return new Coordinate(c[0], c[1], c[2]);
		}
	}
}
