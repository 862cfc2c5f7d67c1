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
//   PLINE p1 p2 [p3 ...] [C]         an LWPOLYLINE at p1's elevation (an old-style 2D POLYLINE when the
//                                    system variable PLINETYPE is 0); C closes it
//   3DPOLY p1 p2 [p3 ...] [C]        a 3D POLYLINE
//   CIRCLE centre radius
//   POINT p
//   INSERT name p                    a block reference (the block record is made when missing)
//   HATCH [P] p1 p2 p3 [...] [L [P] q1 q2 q3 [...]]...   a SOLID hatch: the first ring is the outer
//                                    boundary, each "L" starts an inner loop; rings close by themselves
//                                    (line edges, or a polyline loop after "P", as from a polyline boundary)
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
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Customization;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Core = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using Exception = System.Exception;

namespace Standin
{
	internal class Token
	{
		internal string Text = "";
		internal bool Quoted, Expr, Cancel;
	}

	internal static class Tokenizer
	{
		internal static Token Peek(StringBuilder sb, out int length)
		{
			int i = 0, n = sb.Length;
			while (i < n && char.IsWhiteSpace(sb[i])) i++;
			length = i + 1;
			if (i >= n) return null;
			char c = sb[i];
			if (c == '\x03') return new Token { Text = "\x03", Cancel = true };
			int j = i + 1;
			if (c == '"')
			{
				while (j < n && sb[j] != '"') j++;
				length = Math.Min(j + 1, n);
				return new Token { Text = sb.ToString(i + 1, Math.Min(j, n) - i - 1), Quoted = true };
			}
			if (c == '(')
			{
				bool quote = false;
				for (int depth = 1; j < n && depth > 0; j++)
				{
					if (sb[j] == '"') quote = !quote;
					else if (!quote && sb[j] == '(') depth++;
					else if (!quote && sb[j] == ')') depth--;
				}
				length = j;
				return new Token { Text = sb.ToString(i, j - i), Expr = true };
			}
			while (j < n && !char.IsWhiteSpace(sb[j]) && sb[j] != '\x03' && sb[j] != '(') j++;
			length = j;
			return new Token { Text = sb.ToString(i, j - i) };
		}

		internal static Token Take(StringBuilder sb)
		{
			Token t = Peek(sb, out int len);
			sb.Remove(0, Math.Min(len, sb.Length));
			return t;
		}
	}

	internal class CancelledException : Exception { }

	internal class Command
	{
		internal string Global;
		internal Action Action;
	}

	internal static class Engine
	{
		internal static readonly Dictionary<string, Command> Registry = new Dictionary<string, Command>();
		private static readonly Dictionary<Type, object> instances = new Dictionary<Type, object>();
		internal static string ActiveCommand;
		internal static bool Busy;
		internal static bool WaitingForPoint;
		internal static Jig DraggingJig;
		internal static DateTime Deadline = DateTime.MaxValue;

		internal static void Reset() { Registry.Clear(); instances.Clear(); ActiveCommand = null; Busy = false; WaitingForPoint = false; DraggingJig = null; }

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

		/// <summary>Waits for the next input token, pumping the message loop; past the Pump deadline, or when the host closes, a cancel.</summary>
		internal static Token WaitToken(string prompt, bool point)
		{
			if (!string.IsNullOrEmpty(prompt)) CadHost.Write(prompt.Trim());
			bool was = WaitingForPoint;
			WaitingForPoint = point;
			try
			{
				while (true)
				{
					Document d = Core.DocumentManager.MdiActiveDocument;
					Token t = d == null ? null : Tokenizer.Take(d.Input);
					if (t != null) return t;
					if (!CadHost.IsStarted || CadHost.Closing || DateTime.Now > Deadline) { CadHost.Write("*Cancel* (no input)"); return new Token { Cancel = true }; }
					System.Windows.Forms.Application.DoEvents();
					System.Threading.Thread.Sleep(3);
				}
			}
			finally { WaitingForPoint = was; }
		}

		/// <summary>Waits for a point; null when cancelled, anything else re-prompts.</summary>
		internal static Point3d? WaitPoint(string prompt)
		{
			while (true)
			{
				Token t = WaitToken(prompt, true);
				if (t.Cancel) return null;
				if (TryPoint(t.Text, out Point3d p)) return p;
				CadHost.Write("Invalid point.");
			}
		}

		/// <summary>Runs the next top-level token of the active drawing, when no command is active.</summary>
		internal static bool Step()
		{
			Document d = Core.DocumentManager.MdiActiveDocument;
			if (Busy || ActiveCommand != null || d == null) return false;
			Token t = Tokenizer.Take(d.Input);
			if (t == null) return false;
			Busy = true;
			try
			{
				string name = t.Text.TrimStart('_', '.', '-', '\'').ToUpperInvariant();
				if (t.Cancel || t.Text == ";" || name.Length == 0) return true;
				if (t.Expr) Lisp.Eval(d, t.Text);
				else if (Builtins.Table.TryGetValue(name, out Command c) || Registry.TryGetValue(name, out c)) Run(d, c.Global, c.Action);
				else CadHost.Write("Unknown command \"" + t.Text.ToUpperInvariant() + "\".  Press F1 for help.");
			}
			catch (Exception ex) { CadHost.Write("; error: " + CadHost.Inner(ex).Message); }
			finally { Busy = false; }
			return true;
		}

		internal static void Register(MethodInfo m, string global)
		{
			Registry[global] = new Command
			{
				Global = global,
				Action = () =>
				{
					object target = null;
					if (!m.IsStatic && !instances.TryGetValue(m.DeclaringType, out target))
						instances[m.DeclaringType] = target = Activator.CreateInstance(m.DeclaringType, true);
					m.Invoke(target, null);
				}
			};
		}

		/// <summary>CommandInProgress is the global name; CommandWillStart before, CommandEnded after.</summary>
		private static void Run(Document d, string global, Action action)
		{
			CadHost.Write("Command: " + global);
			ActiveCommand = d.CommandInProgress = global;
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

	/// <summary>The few AutoLISP expressions the plug-in sends, read with the input tokenizer.</summary>
	internal static class Lisp
	{
		internal static object Eval(Document d, string expr)
		{
			var rest = new StringBuilder(expr.Substring(1, expr.Length - (expr.EndsWith(")") ? 2 : 1)));
			string fn = (Tokenizer.Take(rest)?.Text ?? "").ToLowerInvariant();
			var args = new List<object>();
			for (Token t = Tokenizer.Take(rest); t != null; t = Tokenizer.Take(rest))
			{
				if (t.Quoted) args.Add(t.Text);
				else if (t.Expr) args.Add(Eval(d, t.Text));
				else if (long.TryParse(t.Text, NumberStyles.Integer, CultureInfo.InvariantCulture, out long l)) args.Add(l);
				else if (double.TryParse(t.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out double v)) args.Add(v);
				else args.Add(t.Text.Equals("nil", StringComparison.OrdinalIgnoreCase) ? null : t.Text);
			}
			switch (fn)
			{
				case "setvar": SysVars.Set(Convert.ToString(args[0]), args[1]); return args[1];
				case "getvar": { object v = SysVars.Get(Convert.ToString(args[0])); CadHost.Write(Convert.ToString(v, CultureInfo.InvariantCulture)); return v; }
				case "princ": if (args.Count > 0 && args[0] != null) CadHost.Write(Convert.ToString(args[0], CultureInfo.InvariantCulture)); return args.Count > 0 ? args[0] : "";
				case "command":
					// The arguments run next, ahead of what is already queued; "" is Enter.
					d.Input.Insert(0, string.Concat(args.Select(a => (a is string s ? (s.Length == 0 ? ";" : "\"" + s + "\"") : Convert.ToString(a, CultureInfo.InvariantCulture)) + " ")));
					return null;
				default: throw new InvalidOperationException("no function definition: " + fn.ToUpperInvariant());
			}
		}
	}

	internal static class Builtins
	{
		internal static readonly Dictionary<string, Command> Table = new Dictionary<string, Command>();

		static Builtins()
		{
			Add("LINE", Line); Add("PLINE", () => Poly(false)); Add("3DPOLY", () => Poly(true)); Add("CIRCLE", CircleCmd);
			Add("POINT", () => Append(new DBPoint(PointArg("Specify a point:")))); Add("INSERT", Insert); Add("HATCH", HatchCmd); Add("MPOLYGON", MPolygonCmd);
			Add("MOVE", Move); Add("ERASE", Erase); Add("LAYER", Layer, "-LAYER"); Add("ZOOM", Zoom); Add("MAPCSASSIGN", MapCs);
			Add("SCRIPT", Script); Add("QNEW", () => Core.DocumentManager.Create(null)); Add("OPEN", Open);
			Add("CLOSE", () => Core.DocumentManager.Close(Doc)); Add("QUIT", () => CadHost.MainForm?.BeginInvoke(new Action(CadHost.Shutdown)));
			Add("NETLOAD", () => CadHost.NetLoad(Arg("Assembly file name:"))); Add("CUILOAD", CuiLoad); Add("MENUUNLOAD", MenuUnload);
			Add("REDRAW", CadHost.Invalidate); Add("REGEN", CadHost.Invalidate);
		}

		private static void Add(string name, Action a, string global = null) => Table[name] = new Command { Global = global ?? name, Action = a };

		private static Document Doc => Core.DocumentManager.MdiActiveDocument;
		private static Database Db => Doc.Database;

		private static string Arg(string prompt)
		{
			Token t = Engine.WaitToken(prompt, false);
			if (t.Cancel) throw new CancelledException();
			return t.Text;
		}

		private static Point3d PointArg(string prompt) => Engine.WaitPoint(prompt) ?? throw new CancelledException();

		private static double NumArg(string prompt)
		{
			while (true)
			{
				if (double.TryParse(Arg(prompt), NumberStyles.Float, CultureInfo.InvariantCulture, out double v)) return v;
				CadHost.Write("Requires numeric value.");
			}
		}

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
			Token t;
			while (pts.Count < min || ((t = Tokenizer.Peek(Doc.Input, out _)) != null && !t.Quoted && Engine.TryPoint(t.Text, out _)))
				pts.Add(PointArg(pts.Count == 0 ? "Specify first point:" : "Specify next point:"));
			return pts;
		}

		/// <summary>Appends to model space on the current layer (ObjectAppended follows).</summary>
		private static void Append(Entity e) => Doc.LastEntity = ((BlockTableRecord)Db.CurrentSpaceId.GetObject(OpenMode.ForWrite)).AppendEntity(e);

		private static void Line()
		{
			List<Point3d> pts = Points(2);
			if (NextIs("C")) pts.Add(pts[0]);
			NextIs(";");
			for (int i = 0; i + 1 < pts.Count; i++) Append(new Line(pts[i], pts[i + 1]));
		}

		private static void Poly(bool threeD)
		{
			List<Point3d> pts = Points(2);
			bool closed = NextIs("C");
			NextIs(";");
			if (threeD) { Append(new Polyline3d(Poly3dType.SimplePoly, new Point3dCollection(pts.ToArray()), closed)); return; }
			if (Convert.ToInt32(SysVars.Get("PLINETYPE")) == 0) { Append(new Polyline2d(pts.Select(p => new Point3d(p.X, p.Y, pts[0].Z)), closed)); return; }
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

		private static void Insert()
		{
			string name = Arg("Enter block name:");
			Point3d p = PointArg("Specify insertion point:");
			var bt = (BlockTable)Db.BlockTableId.GetObject(OpenMode.ForWrite);
			Append(new BlockReference(p, bt.Has(name) ? bt[name] : bt.Add(new BlockTableRecord { Name = name })));
		}

		private static void HatchCmd()
		{
			var loops = new List<List<Point3d>>();
			var polylines = new List<bool>();
			do { polylines.Add(NextIs("P")); loops.Add(Points(3)); } while (NextIs("L"));
			NextIs(";");
			var h = new Hatch { Elevation = loops[0][0].Z };
			h.SetHatchPattern(HatchPatternType.PreDefined, "SOLID");
			foreach (List<Point3d> l in loops)
			{
				HatchLoopTypes type = l == loops[0] ? HatchLoopTypes.Outermost | HatchLoopTypes.External : HatchLoopTypes.Default;
				if (polylines[loops.IndexOf(l)])
				{
					var vertices = new BulgeVertexCollection();
					foreach (Point3d p in l) vertices.Add(new BulgeVertex(new Point2d(p.X, p.Y), 0));
					h.AppendLoop(new HatchLoop(type | HatchLoopTypes.Polyline) { Polyline = vertices });
					continue;
				}
				var edges = new Curve2dCollection();
				var types = new IntegerCollection();
				for (int j = 0; j < l.Count; j++)
				{
					Point3d a = l[j], b = l[(j + 1) % l.Count];
					edges.Add(new LineSegment2d(new Point2d(a.X, a.Y), new Point2d(b.X, b.Y)));
					types.Add(1);
				}
				h.AppendLoop(type, edges, types);
			}
			Append(h);
		}

		private static void MPolygonCmd()
		{
			List<Point3d> pts = Points(3);
			NextIs(";");
			var loop = new MPolygonLoop();
			foreach (Point3d p in pts) loop.Add(new BulgeVertex(new Point2d(p.X, p.Y), 0));
			var m = new MPolygon { Elevation = pts[0].Z };
			m.AppendMPolygonLoop(loop, false, 0);
			Append(m);
		}

		/// <summary>The implied selection, or the last entity after "L"; each is changed in one transaction.</summary>
		private static int Edit(Func<Action<Entity>> before)
		{
			List<ObjectId> ids = NextIs("L") ? new List<ObjectId> { Doc.LastEntity } : Doc.Implied.ToList();
			ids.RemoveAll(id => !id.IsValid || id.IsErased);
			Action<Entity> change = before();
			if (ids.Count == 0) { CadHost.Write("Nothing selected."); return 0; }
			using (Transaction tr = Db.TransactionManager.StartTransaction())
			{
				foreach (ObjectId id in ids) change((Entity)tr.GetObject(id, OpenMode.ForWrite));
				tr.Commit();
			}
			return ids.Count;
		}

		private static void Move() => Edit(() =>
		{
			Point3d v = PointArg("Specify displacement:");
			return e => e.TransformBy(Matrix3d.Displacement(new Vector3d(v.X, v.Y, v.Z)));
		});

		private static void Erase()
		{
			int n = Edit(() => e => e.Erase());
			if (n == 0) return;
			Doc.Implied.Clear();
			CadHost.Write(n + " found, erased.");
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
			LayerTableRecord l = Db.LayerNamed(name);
			if (l != null) l.Color = c;
			else ((LayerTable)Db.LayerTableId.GetObject(OpenMode.ForWrite)).Add(l = new LayerTableRecord { Name = name, Color = c });
			Db.Clayer = l.ObjectId;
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
				var pts = d.Database.Entities.SelectMany(e => e.Outline).ToList();
				if (pts.Count == 0) return;
				double x0 = pts.Min(p => p.X), x1 = pts.Max(p => p.X), y0 = pts.Min(p => p.Y), y1 = pts.Max(p => p.Y);
				System.Drawing.Size s = CadHost.ViewPixels;
				d.ViewCenter = new Point3d((x0 + x1) / 2, (y0 + y1) / 2, 0);
				d.ViewSize = Math.Max(1e-6, Math.Max(y1 - y0, (x1 - x0) * s.Height / s.Width) * 1.1);
			}
			else { CadHost.Write("Invalid option: " + opt); return; }
			d.RaiseViewChanged();
		}

		private static void MapCs()
		{
			string code = Arg("Enter coordinate system code:").Trim();
			if (code.Length == 0 || code.Equals("NONE", StringComparison.OrdinalIgnoreCase)) { Doc.Map.Wkt = ""; CadHost.Write("Coordinate system cleared."); return; }
			int epsg = EpsgCatalog.ParseCode(code);
			if (EpsgCatalog.Get(epsg) == null) { CadHost.Write("Unknown coordinate system: " + code); return; }
			Doc.Map.Wkt = EpsgCatalog.WktOf(epsg);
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
			try { Core.DocumentManager.Open(Arg("Enter name of drawing to open:")); }
			catch (Autodesk.AutoCAD.Runtime.Exception ex) { CadHost.Write(ex.Message); }
		}

		private static void CuiLoad()
		{
			string f = Paths.Resolve(Arg("Enter name of customization file to load:"));
			if (!File.Exists(f)) { CadHost.Write("Customization file not found: " + f); return; }
			var main = new CustomizationSection(SysVars.MenuName() + ".cuix");
			string full = Path.GetFullPath(f).ToLowerInvariant();
			if (!main.PartialCuiFiles.Contains(full)) main.PartialCuiFiles.Add(full);
			main.Save();
			CadHost.ReloadMenus();
			CadHost.Write("Customization file loaded successfully. Customization Group: " + new CustomizationSection(f).MenuGroupName);
		}

		/// <summary>Unloads the partial files whose menu group is the group, as the host does (not by file name).</summary>
		private static void MenuUnload()
		{
			string group = Arg("Enter the name of the Customization Group to unload:");
			var main = new CustomizationSection(SysVars.MenuName() + ".cuix");
			var gone = main.PartialCuiFiles.Where(p => string.Equals(new CustomizationSection(p).MenuGroupName, group, StringComparison.OrdinalIgnoreCase)).ToList();
			if (gone.Count == 0) { CadHost.Write("Customization Group " + group + " not found."); return; }
			foreach (string p in gone) main.PartialCuiFiles.Remove(p);
			main.Save();
			CadHost.ReloadMenus();
			CadHost.Write("Customization file unloaded successfully. Customization Group: " + group);
		}
	}
}
