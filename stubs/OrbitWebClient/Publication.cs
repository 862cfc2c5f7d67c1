// Stand-in for the panorama server: reads a publication file from the "server" folder (a folder of
// files on this machine; the stand-in reaches no network server).
//
// Publication file format: <server folder>/<publication name>.pub, plain UTF-8 text, one record a
// line, fields separated by '|', numbers with '.' as decimal point. Blank lines and lines starting
// with '#' are ignored. Records:
//   crs|<EPSG code>                        exactly one; the CRS of every coordinate in the file
//   label|<project label>|<R.G.B>          one or more, e.g. label|Street 2026|255.128.0
//   photo|<source/name>|<x>|<y>|<z>[|<label>]   a photo; its label defaults to the first label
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
    internal class PubPhoto
    {
        internal string Id, Label;
        internal double X, Y, Z;
    }

    internal class PubCoverage
    {
        internal string Label;
        internal List<List<double[]>> Paths = new List<List<double[]>>();
    }

    internal class Publication
    {
        internal string Name;
        internal int Crs = -1;
        internal readonly List<KeyValuePair<string, string>> Labels = new List<KeyValuePair<string, string>>();
        internal readonly List<PubPhoto> Photos = new List<PubPhoto>();
        internal readonly List<PubCoverage> Coverages = new List<PubCoverage>();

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
                            pub.Crs = Standin.EpsgCatalog.ParseCode(f[1]);
                            if (Standin.EpsgCatalog.Get(pub.Crs) == null) throw new FormatException("unknown CRS " + f[1]);
                            break;
                        case "label":
                            if (f[2].Split('.').Length != 3 || f[2].Split('.').Any(c => !byte.TryParse(c, out _)))
                                throw new FormatException("colour is not R.G.B");
                            pub.Labels.Add(new KeyValuePair<string, string>(f[1], f[2]));
                            break;
                        case "photo":
                            pub.Photos.Add(new PubPhoto
                            {
                                Id = f[1], X = Num(f[2]), Y = Num(f[3]), Z = Num(f[4]),
                                Label = f.Length > 5 ? f[5] : null
                            });
                            break;
                        case "coverage":
                            var cov = new PubCoverage { Label = f[1] };
                            for (int p = 2; p < f.Length; p++)
                            {
                                var path2 = f[p].Split(';').Select(Point).ToList();
                                if (path2.Count < 2) throw new FormatException("a path needs two points");
                                cov.Paths.Add(path2);
                            }
                            if (cov.Paths.Count == 0) throw new FormatException("a coverage needs a path");
                            pub.Coverages.Add(cov);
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
            foreach (PubPhoto p in pub.Photos)
                if (p.Label == null) p.Label = pub.Labels[0].Key;
            return pub;
        }

        private static double Num(string s) => double.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);

        private static double[] Point(string s)
        {
            string[] c = s.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (c.Length != 3) throw new FormatException("a point is 'x y z'");
            return new[] { Num(c[0]), Num(c[1]), Num(c[2]) };
        }
    }
}
