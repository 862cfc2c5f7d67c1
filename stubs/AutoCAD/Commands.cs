// Stand-in for the host (AutoCAD Map 3D): input tokens, command dispatch and the built-in commands.
//
// Input is read in tokens split at spaces and line ends; a "quoted string" or a (parenthesised expression)
// stays one token; "\x03" is a token of its own and cancels what waits for input. A command name is
// case-insensitive, leading "_", "." "-" and "'" ignored. Points are x,y or x,y,z (invariant culture).
// Commands run when no command is active; a command waiting for input takes the next token.
// Lists of points end at the first token that is not a point (or when the input runs out once the
// minimum is given); an optional ";" after a list is taken as its end.
//
//   LINE p1 p2 [p3 ...] [C]          one LINE entity per segment (C closes back to p1)
//   PLINE p1 p2 [p3 ...] [C]         an LWPOLYLINE at p1's elevation; C closes it
//   3DPOLY p1 p2 [p3 ...] [C]        a 3D POLYLINE
//   CIRCLE centre radius
//   POINT p
//   INSERT name p                    a block reference (the block record is made when missing)
//   HATCH p1 p2 p3 [...] [L q1 q2 q3 [...]]...   a SOLID hatch: the first ring is the outer boundary,
//                                    each "L" starts an inner loop; rings close by themselves (line edges)
//   MPOLYGON p1 p2 p3 [...]          an MPolygon of one loop
//   MOVE [L] dx,dy[,dz]              moves the implied selection (or the last entity with L)
//   ERASE [L]                        erases the implied selection (or the last entity with L)
//   -LAYER name colour               makes (or recolours) the layer and sets it current; colour is an ACI
//                                    number 1-255 or a true colour "r,g,b"
//   ZOOM C x,y height | ZOOM E       centre and view height in drawing units / extents (ViewChanged)
//   MAPCSASSIGN code                 catalog code, e.g. 32631 or EPSG:32631; "" or NONE clears it
//   SCRIPT file | OPEN file | QNEW | CLOSE | QUIT | NETLOAD file | CUILOAD file | MENUUNLOAD group
//   REDRAW | REGEN
//   (setvar "NAME" value) (getvar "NAME") (princ [x]) (command "name" arg ...)
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Customization;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Core = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using Exception = System.Exception;

namespace Standin
{
    internal class Token
    {
        internal string Text = "";
        internal bool Quoted, Expr, Cancel;
        internal static Token CancelToken => new Token { Text = "\x03", Cancel = true };
        public override string ToString() => Cancel ? "^C" : Quoted ? "\"" + Text + "\"" : Text;
    }

    internal static class Tokenizer
    {
        internal static Token Peek(StringBuilder sb, out int length)
        {
            int i = 0, n = sb.Length;
            length = 0;
            while (i < n && char.IsWhiteSpace(sb[i])) i++;
            if (i >= n) return null;
            char c = sb[i];
            var t = new Token();
            if (c == '\x03') { length = i + 1; return Token.CancelToken; }
            if (c == '"')
            {
                int j = i + 1;
                while (j < n && sb[j] != '"') j++;
                t.Text = sb.ToString(i + 1, Math.Min(j, n) - i - 1);
                t.Quoted = true;
                length = Math.Min(j + 1, n);
                return t;
            }
            if (c == '(')
            {
                int depth = 0, j = i;
                bool quote = false;
                for (; j < n; j++)
                {
                    if (sb[j] == '"') quote = !quote;
                    else if (!quote && sb[j] == '(') depth++;
                    else if (!quote && sb[j] == ')' && --depth == 0) break;
                }
                length = Math.Min(j + 1, n);
                t.Text = sb.ToString(i, length - i);
                t.Expr = true;
                return t;
            }
            int k = i;
            while (k < n && !char.IsWhiteSpace(sb[k]) && sb[k] != '\x03' && sb[k] != '(') k++;
            t.Text = sb.ToString(i, k - i);
            length = k;
            return t;
        }

        internal static Token Take(StringBuilder sb)
        {
            Token t = Peek(sb, out int len);
            sb.Remove(0, len);
            return t;
        }
    }

    internal class CancelledException : Exception { }

    internal static class Engine
    {
        internal class PluginCommand { internal string Global; internal MethodInfo Method; }

        internal static readonly Dictionary<string, PluginCommand> Registry = new Dictionary<string, PluginCommand>();
        private static readonly Dictionary<Type, object> instances = new Dictionary<Type, object>();
        internal static string ActiveCommand;
        internal static bool Busy;
        internal static bool WaitingForPoint;
        internal static Jig DraggingJig;
        internal static DateTime Deadline = DateTime.MaxValue;

        internal static void Reset() { Registry.Clear(); instances.Clear(); ActiveCommand = null; Busy = false; WaitingForPoint = false; DraggingJig = null; }

        private static Document Doc => Core.DocumentManager.MdiActiveDocument;

        internal static string PointText(Point3d p) => string.Format(CultureInfo.InvariantCulture, "{0:R},{1:R},{2:R}", p.X, p.Y, p.Z);

        internal static bool TryPoint(string s, out Point3d p)
        {
            p = Point3d.Origin;
            string[] parts = (s ?? "").Split(',');
            if (parts.Length < 2 || parts.Length > 3) return false;
            var v = new double[3];
            for (int i = 0; i < parts.Length; i++)
                if (!double.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out v[i])) return false;
            p = new Point3d(v[0], v[1], v[2]);
            return true;
        }

        /// <summary>Waits for the next token of the active drawing's input, pumping the message loop. Past the
        /// Pump deadline, or when the host closes, it answers a cancel.</summary>
        internal static Token WaitToken(string prompt, bool point)
        {
            if (!string.IsNullOrEmpty(prompt)) CadHost.Write(prompt.Trim());
            bool was = WaitingForPoint;
            WaitingForPoint = point;
            try
            {
                while (true)
                {
                    Document d = Doc;
                    Token t = d == null ? null : Tokenizer.Take(d.Input);
                    if (t != null) return t;
                    if (!CadHost.IsStarted || CadHost.Closing || DateTime.Now > Deadline) { CadHost.Write("*Cancel* (no input)"); return Token.CancelToken; }
                    System.Windows.Forms.Application.DoEvents();
                    System.Threading.Thread.Sleep(3);
                }
            }
            finally { WaitingForPoint = was; }
        }

        /// <summary>Takes the first "\x03" waiting in the drawing's input, if any.</summary>
        internal static bool TakeCancel(Document d)
        {
            System.Windows.Forms.Application.DoEvents();
            int i = d.Input.ToString().IndexOf('\x03');
            if (i < 0) return false;
            d.Input.Remove(i, 1);
            return true;
        }

        /// <summary>Runs the next top-level token of the active drawing, when no command is active.</summary>
        internal static bool Step()
        {
            if (Busy || ActiveCommand != null) return false;
            Document d = Doc;
            if (d == null) return false;
            Token t = Tokenizer.Take(d.Input);
            if (t == null) return false;
            Busy = true;
            try { Dispatch(d, t); }
            finally { Busy = false; }
            return true;
        }

        private static void Dispatch(Document d, Token t)
        {
            if (t.Cancel || t.Text == ";") return;
            if (t.Expr) { try { Lisp.Run(d, t.Text); } catch (Exception ex) { CadHost.Write("; error: " + CadHost.Inner(ex).Message); } return; }
            string name = t.Text.TrimStart('_', '.', '-', '\'').ToUpperInvariant();
            if (name.Length == 0) return;
            if (Builtins.Table.TryGetValue(name, out var b)) { Run(d, b.Global, b.Action); return; }
            if (Registry.TryGetValue(name, out PluginCommand c)) { Run(d, c.Global, () => Invoke(c)); return; }
            if (TryPoint(t.Text, out _) || double.TryParse(t.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out _)) { CadHost.Write("Point or option keyword required."); return; }
            CadHost.Write("Unknown command \"" + t.Text.ToUpperInvariant() + "\".  Press F1 for help.");
        }

        private static void Invoke(PluginCommand c)
        {
            object target = null;
            if (!c.Method.IsStatic && !instances.TryGetValue(c.Method.DeclaringType, out target))
                instances[c.Method.DeclaringType] = target = Activator.CreateInstance(c.Method.DeclaringType, true);
            c.Method.Invoke(target, null);
        }

        /// <summary>CommandInProgress is the global name in upper case; CommandWillStart before, CommandEnded after.</summary>
        internal static void Run(Document d, string global, Action action)
        {
            CadHost.Write("Command: " + global);
            ActiveCommand = global;
            d.CommandInProgress = global;
            try
            {
                d.RaiseWillStart(global);
                action();
            }
            catch (CancelledException) { CadHost.Write("*Cancel*"); }
            catch (Exception ex) { Exception i = CadHost.Inner(ex); CadHost.Write("; error: " + i.GetType().Name + ": " + i.Message); }
            finally
            {
                d.CommandInProgress = "";
                ActiveCommand = null;
                d.RaiseEnded(global);
                CadHost.Invalidate();
            }
        }
    }

    /// <summary>The few AutoLISP expressions the plug-in sends.</summary>
    internal static class Lisp
    {
        internal static void Run(Document d, string text)
        {
            int pos = 0;
            object expr = Read(text, ref pos);
            Eval(d, expr);
        }

        private static object Read(string s, ref int i)
        {
            while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
            if (i >= s.Length) return null;
            if (s[i] == '(')
            {
                i++;
                var list = new List<object>();
                while (true)
                {
                    while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
                    if (i >= s.Length) break;
                    if (s[i] == ')') { i++; break; }
                    list.Add(Read(s, ref i));
                }
                return list;
            }
            if (s[i] == '"')
            {
                int j = s.IndexOf('"', i + 1);
                if (j < 0) j = s.Length;
                string str = s.Substring(i + 1, j - i - 1);
                i = Math.Min(j + 1, s.Length);
                return new StringBuilder(str); // a string literal
            }
            int k = i;
            while (k < s.Length && !char.IsWhiteSpace(s[k]) && s[k] != '(' && s[k] != ')') k++;
            string atom = s.Substring(i, k - i);
            i = k;
            if (long.TryParse(atom, NumberStyles.Integer, CultureInfo.InvariantCulture, out long l)) return l;
            if (double.TryParse(atom, NumberStyles.Float, CultureInfo.InvariantCulture, out double dbl)) return dbl;
            return atom; // a symbol
        }

        private static object Eval(Document d, object e)
        {
            if (e is StringBuilder sb) return sb.ToString();
            if (!(e is List<object> list)) return e is string sym && sym.Equals("nil", StringComparison.OrdinalIgnoreCase) ? null : e;
            if (list.Count == 0) return null;
            string fn = (list[0] as string ?? "").ToLowerInvariant();
            var args = list.Skip(1).Select(a => Eval(d, a)).ToList();
            switch (fn)
            {
                case "setvar": SysVars.Set(Convert.ToString(args[0]), args[1]); return args[1];
                case "getvar": { object v = SysVars.Get(Convert.ToString(args[0])); CadHost.Write(Convert.ToString(v, CultureInfo.InvariantCulture)); return v; }
                case "princ": if (args.Count > 0 && args[0] != null) CadHost.Write(Convert.ToString(args[0], CultureInfo.InvariantCulture)); return args.Count > 0 ? args[0] : "";
                case "command":
                    {
                        // The arguments run next, ahead of what is already queued; "" is Enter.
                        var text = new StringBuilder();
                        foreach (object a in args)
                            text.Append(a is string s ? (s.Length == 0 ? ";" : "\"" + s + "\"") : Convert.ToString(a, CultureInfo.InvariantCulture)).Append(' ');
                        d.Input.Insert(0, text.ToString());
                        return null;
                    }
                default: throw new InvalidOperationException("no function definition: " + fn.ToUpperInvariant());
            }
        }
    }

    internal static class Builtins
    {
        internal class Builtin { internal string Global; internal Action Action; }
        internal static readonly Dictionary<string, Builtin> Table = new Dictionary<string, Builtin>();

        static Builtins()
        {
            Add("LINE", Line); Add("PLINE", () => Poly(false)); Add("3DPOLY", () => Poly(true)); Add("CIRCLE", CircleCmd);
            Add("POINT", PointCmd); Add("INSERT", Insert); Add("HATCH", HatchCmd); Add("MPOLYGON", MPolygonCmd);
            Add("MOVE", Move); Add("ERASE", Erase); Add("LAYER", Layer, "-LAYER"); Add("ZOOM", Zoom); Add("MAPCSASSIGN", MapCs);
            Add("SCRIPT", Script); Add("QNEW", () => Core.DocumentManager.Create(null)); Add("NEW", () => Core.DocumentManager.Create(null));
            Add("OPEN", Open); Add("CLOSE", () => Core.DocumentManager.Close(Doc)); Add("QUIT", Quit); Add("EXIT", Quit, "QUIT");
            Add("NETLOAD", () => CadHost.NetLoad(Arg("Assembly file name:"))); Add("CUILOAD", CuiLoad); Add("MENUUNLOAD", MenuUnload);
            Add("REDRAW", CadHost.Invalidate); Add("REGEN", CadHost.Invalidate);
        }

        private static void Add(string name, Action a, string global = null) => Table[name] = new Builtin { Global = global ?? name, Action = a };

        private static Document Doc => Core.DocumentManager.MdiActiveDocument;
        private static Database Db => Doc.Database;
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        private static string Arg(string prompt)
        {
            Token t = Engine.WaitToken(prompt, false);
            if (t.Cancel) throw new CancelledException();
            return t.Text;
        }

        private static Point3d PointArg(string prompt)
        {
            while (true)
            {
                Token t = Engine.WaitToken(prompt, true);
                if (t.Cancel) throw new CancelledException();
                if (Engine.TryPoint(t.Text, out Point3d p)) return p;
                CadHost.Write("Invalid point.");
            }
        }

        private static double NumArg(string prompt)
        {
            while (true)
            {
                string s = Arg(prompt);
                if (double.TryParse(s, NumberStyles.Float, Inv, out double v)) return v;
                CadHost.Write("Requires numeric value.");
            }
        }

        private static bool NextIsPoint() { Token t = Tokenizer.Peek(Doc.Input, out _); return t != null && !t.Quoted && Engine.TryPoint(t.Text, out _); }

        private static bool NextIs(string word)
        {
            Token t = Tokenizer.Peek(Doc.Input, out int len);
            if (t == null || t.Cancel || !string.Equals(t.Text, word, StringComparison.OrdinalIgnoreCase)) return false;
            Doc.Input.Remove(0, len);
            return true;
        }

        /// <summary>At least min points (waiting for them), then as many as follow.</summary>
        private static List<Point3d> Points(int min)
        {
            var pts = new List<Point3d>();
            while (pts.Count < min || NextIsPoint()) pts.Add(PointArg(pts.Count == 0 ? "Specify first point:" : "Specify next point:"));
            return pts;
        }

        private static void EndList() => NextIs(";");

        /// <summary>Appends to model space in a committed transaction (ObjectAppended follows).</summary>
        private static void Append(Entity e)
        {
            using (Transaction tr = Db.TransactionManager.StartTransaction())
            {
                var ms = (BlockTableRecord)tr.GetObject(Db.CurrentSpaceId, OpenMode.ForWrite);
                Doc.LastEntity = ms.AppendEntity(e);
                tr.AddNewlyCreatedDBObject(e, true);
                tr.Commit();
            }
        }

        private static void Line()
        {
            List<Point3d> pts = Points(2);
            if (NextIs("C")) pts.Add(pts[0]);
            EndList();
            for (int i = 0; i + 1 < pts.Count; i++) Append(new Line(pts[i], pts[i + 1]));
        }

        private static void Poly(bool threeD)
        {
            List<Point3d> pts = Points(2);
            bool closed = NextIs("C");
            EndList();
            if (threeD) { Append(new Polyline3d(Poly3dType.SimplePoly, new Point3dCollection(pts.ToArray()), closed)); return; }
            var pl = new Polyline { Elevation = pts[0].Z };
            for (int i = 0; i < pts.Count; i++) pl.AddVertexAt(i, new Point2d(pts[i].X, pts[i].Y), 0, 0, 0);
            pl.Closed = closed;
            Append(pl);
        }

        private static void CircleCmd()
        {
            Point3d c = PointArg("Specify center point for circle:");
            Append(new Circle(c, Vector3d.ZAxis, NumArg("Specify radius of circle:")));
        }

        private static void PointCmd() => Append(new DBPoint(PointArg("Specify a point:")));

        private static void Insert()
        {
            string name = Arg("Enter block name:");
            Point3d p = PointArg("Specify insertion point:");
            ObjectId btr;
            using (Transaction tr = Db.TransactionManager.StartTransaction())
            {
                var bt = (BlockTable)tr.GetObject(Db.BlockTableId, OpenMode.ForWrite);
                btr = bt.Has(name) ? bt[name] : bt.Add(new BlockTableRecord { Name = name });
                tr.Commit();
            }
            Append(new BlockReference(p, btr));
        }

        private static List<List<Point3d>> Loops()
        {
            var loops = new List<List<Point3d>> { Points(3) };
            while (NextIs("L")) loops.Add(Points(3));
            EndList();
            return loops;
        }

        private static void HatchCmd()
        {
            List<List<Point3d>> loops = Loops();
            var h = new Hatch { Elevation = loops[0][0].Z };
            h.SetHatchPattern(HatchPatternType.PreDefined, "SOLID");
            for (int i = 0; i < loops.Count; i++)
            {
                var edges = new Curve2dCollection();
                var types = new IntegerCollection();
                List<Point3d> l = loops[i];
                for (int j = 0; j < l.Count; j++)
                {
                    edges.Add(new LineSegment2d(new Point2d(l[j].X, l[j].Y), new Point2d(l[(j + 1) % l.Count].X, l[(j + 1) % l.Count].Y)));
                    types.Add(1);
                }
                h.AppendLoop(i == 0 ? HatchLoopTypes.Outermost | HatchLoopTypes.External : HatchLoopTypes.Default, edges, types);
            }
            Append(h);
        }

        private static void MPolygonCmd()
        {
            List<Point3d> pts = Points(3);
            EndList();
            var loop = new MPolygonLoop();
            foreach (Point3d p in pts) loop.Add(new BulgeVertex(new Point2d(p.X, p.Y), 0));
            var m = new MPolygon { Elevation = pts[0].Z };
            m.AppendMPolygonLoop(loop, false, 0);
            Append(m);
        }

        private static List<ObjectId> Targets()
        {
            if (NextIs("L")) return Doc.LastEntity.IsValid && !Doc.LastEntity.IsErased ? new List<ObjectId> { Doc.LastEntity } : new List<ObjectId>();
            return Doc.Implied.Where(id => id.IsValid && !id.IsErased).ToList();
        }

        private static void Move()
        {
            List<ObjectId> ids = Targets();
            Point3d v = PointArg("Specify displacement:");
            if (ids.Count == 0) { CadHost.Write("Nothing selected."); return; }
            using (Transaction tr = Db.TransactionManager.StartTransaction())
            {
                foreach (ObjectId id in ids) ((Entity)tr.GetObject(id, OpenMode.ForWrite)).TransformBy(Matrix3d.Displacement(new Vector3d(v.X, v.Y, v.Z)));
                tr.Commit();
            }
        }

        private static void Erase()
        {
            List<ObjectId> ids = Targets();
            if (ids.Count == 0) { CadHost.Write("Nothing selected."); return; }
            using (Transaction tr = Db.TransactionManager.StartTransaction())
            {
                foreach (ObjectId id in ids) tr.GetObject(id, OpenMode.ForWrite).Erase();
                tr.Commit();
            }
            Doc.Implied.Clear();
            CadHost.Write(ids.Count + " found, erased.");
        }

        private static void Layer()
        {
            string name = Arg("Enter layer name:");
            string colour = Arg("Enter color (ACI number or r,g,b):");
            Color c;
            string[] rgb = colour.Split(',');
            if (rgb.Length == 3 && rgb.All(x => byte.TryParse(x, out _))) c = Color.FromRgb(byte.Parse(rgb[0]), byte.Parse(rgb[1]), byte.Parse(rgb[2]));
            else if (short.TryParse(colour, out short aci) && aci >= 1 && aci <= 255) c = Color.FromColorIndex(ColorMethod.ByAci, aci);
            else { CadHost.Write("Invalid color: " + colour); return; }
            using (Transaction tr = Db.TransactionManager.StartTransaction())
            {
                var lt = (LayerTable)tr.GetObject(Db.LayerTableId, OpenMode.ForWrite);
                LayerTableRecord l;
                if (lt.Has(name)) { l = (LayerTableRecord)tr.GetObject(lt[name], OpenMode.ForWrite); l.Color = c; }
                else { l = new LayerTableRecord { Name = name, Color = c }; lt.Add(l); tr.AddNewlyCreatedDBObject(l, true); }
                Db.Clayer = l.ObjectId;
                tr.Commit();
            }
        }

        private static void Zoom()
        {
            string opt = Arg("Specify corner of window, or [Center/Extents]:").ToUpperInvariant();
            Document d = Doc;
            if (opt == "C" || opt == "CENTER")
            {
                Point3d c = PointArg("Specify center point:");
                double h = NumArg("Enter magnification or height:");
                if (h <= 0) { CadHost.Write("Requires a positive height."); return; }
                d.ViewCenter = new Point3d(c.X, c.Y, 0);
                d.ViewSize = h;
            }
            else if (opt == "E" || opt == "EXTENTS")
            {
                var pts = d.Database.Entities.SelectMany(e => e is Circle ci ? new[] { ci.Center + new Vector3d(ci.Radius, ci.Radius, 0), ci.Center - new Vector3d(ci.Radius, ci.Radius, 0) } : e.Outline.ToArray()).ToList();
                if (pts.Count == 0) return;
                double x0 = pts.Min(p => p.X), x1 = pts.Max(p => p.X), y0 = pts.Min(p => p.Y), y1 = pts.Max(p => p.Y);
                System.Drawing.Size s = CadHost.ViewPixels;
                d.ViewCenter = new Point3d((x0 + x1) / 2, (y0 + y1) / 2, 0);
                d.ViewSize = Math.Max(1e-6, Math.Max(y1 - y0, (x1 - x0) * s.Height / s.Width) * 1.1);
            }
            else { CadHost.Write("Invalid option: " + opt); return; }
            d.RaiseViewChanged();
            CadHost.Invalidate();
        }

        private static void MapCs()
        {
            string code = Arg("Enter coordinate system code:").Trim();
            Document d = Doc;
            if (code.Length == 0 || code.Equals("NONE", StringComparison.OrdinalIgnoreCase)) { d.Map.Wkt = ""; CadHost.Write("Coordinate system cleared."); return; }
            int epsg = EpsgCatalog.ParseCode(code);
            if (epsg < 0 || EpsgCatalog.Get(epsg) == null) { CadHost.Write("Unknown coordinate system: " + code); return; }
            d.Map.Wkt = EpsgCatalog.WktOf(epsg);
            CadHost.Write("Coordinate system set to EPSG:" + epsg + " (" + CsCodes.IdOf(epsg) + ").");
        }

        private static void Script()
        {
            string f = Paths.Resolve(Arg("Enter script file name:"));
            if (!File.Exists(f)) { CadHost.Write("Script file not found: " + f); return; }
            Doc.Input.Insert(0, File.ReadAllText(f) + "\n");
        }

        private static void Open()
        {
            string f = Arg("Enter name of drawing to open:");
            try { Core.DocumentManager.Open(f); }
            catch (Autodesk.AutoCAD.Runtime.Exception ex) { CadHost.Write(ex.Message); }
        }

        private static void Quit()
        {
            var f = CadHost.MainForm;
            if (f != null) f.BeginInvoke(new Action(CadHost.Shutdown));
        }

        private static CustomizationSection MainCui() => new CustomizationSection(SysVars.MenuName() + ".cuix");

        private static void CuiLoad()
        {
            string f = Paths.Resolve(Arg("Enter name of customization file to load:"));
            if (!File.Exists(f)) { CadHost.Write("Customization file not found: " + f); return; }
            CustomizationSection main = MainCui();
            string full = Path.GetFullPath(f).ToLowerInvariant();
            if (!main.PartialCuiFiles.Contains(full)) main.PartialCuiFiles.Add(full);
            main.Save();
            CadHost.ReloadMenus();
            CadHost.Write("Customization file loaded successfully. Customization Group: " + new CustomizationSection(f).MenuGroupName);
        }

        private static void MenuUnload()
        {
            string group = Arg("Enter the name of the Customization Group to unload:");
            CustomizationSection main = MainCui();
            var gone = main.PartialCuiFiles.Where(p =>
            {
                if (Path.GetFileNameWithoutExtension(Paths.Norm(p)).Equals(group, StringComparison.OrdinalIgnoreCase)) return true;
                string r = Paths.Resolve(p);
                try { return File.Exists(r) && string.Equals(new CustomizationSection(r).MenuGroupName, group, StringComparison.OrdinalIgnoreCase); }
                catch { return false; }
            }).ToList();
            if (gone.Count == 0) { CadHost.Write("Customization Group " + group + " not found."); return; }
            foreach (string p in gone) main.PartialCuiFiles.Remove(p);
            main.Save();
            CadHost.ReloadMenus();
            CadHost.Write("Customization file unloaded successfully. Customization Group: " + group);
        }
    }
}
