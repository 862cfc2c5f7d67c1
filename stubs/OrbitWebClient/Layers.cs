// Stand-in for the panorama web-client SDK: the WKT overlay layers the client is given, kept as
// plain records (StandinLayer), and the small WKT reader that counts their features.
// It reads MULTIPOINT, MULTILINESTRING and MULTIPOLYGON, with or without Z (Z: three numbers a
// point, else two), or EMPTY. A point of a MULTIPOINT may be bare or in parentheses; a line needs
// two points; a polygon ring needs four points and must end on its first point.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Orbit
{
    /// <summary>Stand-in only: one stored WKT layer, as the plug-in sent it.</summary>
    public sealed class StandinLayer
    {
        internal readonly List<string> wkt = new List<string>(), srs = new List<string>();
        public string Name { get; internal set; }
        /// <summary>The legend given to AddWKTLayer.</summary>
        public LegendParameters Legend { get; internal set; }
        /// <summary>The WKT texts: the first from AddWKTLayer, then one for each AddWKTToWKTLayer.</summary>
        public IReadOnlyList<string> Wkt => wkt;
        /// <summary>The srs each text was given with ("EPSG:n" or "n"), in the same order.</summary>
        public IReadOnlyList<string> Srs => srs;
        /// <summary>The features of all the texts together.</summary>
        public int FeatureCount { get; internal set; }
        public override string ToString() => Name + " (" + FeatureCount + " feature" + (FeatureCount == 1 ? "" : "s") + ")";
    }

    /// <summary>Counts the features of a WKT text; throws FormatException when it does not parse.</summary>
    internal sealed class WktReader
    {
        private readonly string s;
        private int pos, dim;

        private WktReader(string text) { s = text ?? ""; }

        internal static int CountFeatures(string text)
        {
            var r = new WktReader(text);
            string type = r.Word();
            if (type != "MULTIPOINT" && type != "MULTILINESTRING" && type != "MULTIPOLYGON")
                throw r.Error("MULTIPOINT, MULTILINESTRING or MULTIPOLYGON expected");
            r.dim = 2;
            int save = r.pos;
            string w = r.Word();
            if (w == "Z") { r.dim = 3; save = r.pos; w = r.Word(); }
            int count = 0;
            if (w != "EMPTY")
            {
                r.pos = save;
                count = r.List(() =>
                {
                    if (type == "MULTIPOINT") { if (r.Peek() == '(') r.List(r.Point); else r.Point(); }
                    else if (type == "MULTILINESTRING") r.Line(2, false);
                    else r.List(() => r.Line(4, true));
                });
            }
            r.Skip();
            if (r.pos != r.s.Length) throw r.Error("text after the end of the geometry");
            return count;
        }

        private FormatException Error(string what) => new FormatException("WKT: " + what + " at character " + (pos + 1));

        private void Skip() { while (pos < s.Length && char.IsWhiteSpace(s[pos])) pos++; }

        private char Peek() { Skip(); return pos < s.Length ? s[pos] : '\0'; }

        private void Expect(char c) { if (Peek() != c) throw Error("'" + c + "' expected"); pos++; }

        private string Word()
        {
            Skip();
            int start = pos;
            while (pos < s.Length && char.IsLetter(s[pos])) pos++;
            return s.Substring(start, pos - start).ToUpperInvariant();
        }

        /// <summary>"(" item {"," item} ")"; returns the number of items.</summary>
        private int List(Action item)
        {
            Expect('(');
            int n = 0;
            for (;;) { item(); n++; if (Peek() != ',') break; pos++; }
            Expect(')');
            return n;
        }

        private double[] Coordinates()
        {
            var c = new double[dim];
            for (int i = 0; i < dim; i++)
            {
                Skip();
                int start = pos;
                while (pos < s.Length && "+-.0123456789eE".IndexOf(s[pos]) >= 0) pos++;
                if (!double.TryParse(s.Substring(start, pos - start), NumberStyles.Float, CultureInfo.InvariantCulture, out c[i]))
                    throw Error(dim + " numbers expected");
            }
            return c;
        }

        private void Point() => Coordinates();

        private void Line(int min, bool closed)
        {
            var pts = new List<double[]>();
            List(() => pts.Add(Coordinates()));
            if (pts.Count < min) throw Error((closed ? "a ring" : "a line") + " needs " + min + " points");
            if (closed)
                for (int i = 0; i < dim; i++)
                    if (pts[0][i] != pts[pts.Count - 1][i]) throw Error("ring not closed");
        }
    }
}
