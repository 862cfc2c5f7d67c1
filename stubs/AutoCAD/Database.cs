// Stand-in for the host (AutoCAD Map 3D) .NET API: the drawing database (Autodesk.AutoCAD.DatabaseServices):
// object ids, transactions, the layer and block tables, model space, the entity types the plug-in reads
// (Line, Polyline, Polyline3d, Polyline2d, Circle, DBPoint, BlockReference, Hatch, MPolygon) with their DXF
// names and nearest-point maths, and the database events. A layer's colour is read only while the record is
// open in a transaction, as the host's objects are closed when their transaction ends.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
	public enum OpenMode { ForRead = 0, ForWrite = 1 }
	public enum Poly3dType { SimplePoly = 0 }
	public enum HatchPatternType { PreDefined = 1 }
	[Flags] public enum HatchLoopTypes { Default = 0, External = 1, Polyline = 2, Outermost = 16 }
	public enum LineWeight { ByLayer = -1, LineWeight080 = 80 }

	public struct ObjectId : IEquatable<ObjectId>
	{
		internal ObjectId(Database db, long handle) { Database = db; Handle = handle; }
		public Database Database { get; }
		internal long Handle { get; }
		public bool IsNull => Handle == 0;
		public bool IsValid => !IsNull && Database != null && Database.Find(Handle) != null;
		public bool IsErased => IsValid && Database.Find(Handle).IsErased;
		public DBObject GetObject(OpenMode mode, bool openErased = false)
		{
			DBObject o = IsNull || Database == null ? null : Database.Find(Handle);
			if (o == null) throw new Runtime.Exception(ErrorStatus.NullObjectId, "eNullObjectId");
			if (o.IsErased && !openErased) throw new Runtime.Exception(ErrorStatus.WasErased, "eWasErased");
			return o;
		}
		public bool Equals(ObjectId o) => o.Handle == Handle && o.Database == Database;
		public override bool Equals(object o) => o is ObjectId id && Equals(id);
		public override int GetHashCode() => Handle.GetHashCode();
		public static bool operator ==(ObjectId a, ObjectId b) => a.Equals(b);
		public static bool operator !=(ObjectId a, ObjectId b) => !a.Equals(b);
		public override string ToString() => "(" + Handle + ")";
	}


	public abstract class DBObject : RXObject
	{
		public ObjectId ObjectId { get; internal set; }
		public Database Database { get; internal set; }
		public bool IsErased { get; internal set; }
		/// <summary>The transactions that have it open.</summary>
		internal int OpenCount;
		internal abstract string DxfName { get; }
		/// <summary>A copy outside the database, which stays readable.</summary>
		public object Clone() { var c = (DBObject)MemberwiseClone(); c.ObjectId = default(ObjectId); c.Database = null; c.OpenCount = 0; return c; }
		public RXClass GetRXClass() => new RXClass(DxfName);
		/// <summary>
		/// Erases without the object being open for write, unlike AutoCAD, which throws
		/// eNotOpenForWrite for an object not opened ForWrite.
		/// </summary>
		public void Erase()
		{
			IsErased = true;
			Standin.CadHost.Invalidate();
		}
		/// <summary>Reported at once, or when the open transaction commits.</summary>
		protected void Modified() => Database?.NoteModified(this);
	}

	public class ObjectEventArgs : EventArgs
	{
		public ObjectEventArgs(DBObject obj) { DBObject = obj; }
		public DBObject DBObject { get; }
	}
	public delegate void ObjectEventHandler(object sender, ObjectEventArgs e);

	public struct TypedValue
	{
		public TypedValue(int typeCode, object value) { TypeCode = (short)typeCode; Value = value; }
		public short TypeCode { get; }
		public object Value { get; }
	}

	public class Database : IDisposable
	{
		private static long nextHandle = 0x1F0;
		private readonly Dictionary<long, DBObject> objects = new Dictionary<long, DBObject>();
		private readonly LayerTable layers;
		private readonly BlockTable blocks;

		public Database()
		{
			TransactionManager = new TransactionManager(this);
			layers = new LayerTable();
			Register(layers);
			blocks = new BlockTable();
			Register(blocks);
			var zero = new LayerTableRecord { Name = "0", Color = Color.FromColorIndex(ColorMethod.ByAci, 7) };
			layers.Add(zero);
			Clayer = zero.ObjectId;
			var ms = new BlockTableRecord { Name = BlockTableRecord.ModelSpace };
			blocks.Add(ms);
		}

		public TransactionManager TransactionManager { get; }
		public ObjectId LayerTableId => layers.ObjectId;
		public ObjectId BlockTableId => blocks.ObjectId;
		public ObjectId CurrentSpaceId => blocks[BlockTableRecord.ModelSpace];
		public ObjectId Clayer { get; set; }
		public bool LineWeightDisplay { get; set; }

		public event ObjectEventHandler ObjectAppended;
		public event ObjectEventHandler ObjectModified;

		/// <summary>
		/// Does nothing in this stub, unlike AutoCAD, where disposing a Database releases the
		/// drawing it holds.
		/// </summary>
		public void Dispose() { }

		internal DBObject Find(long handle) => objects.TryGetValue(handle, out DBObject o) ? o : null;

		internal ObjectId Register(DBObject o)
		{
			if (!o.ObjectId.IsNull) return o.ObjectId;
			long h = System.Threading.Interlocked.Increment(ref nextHandle);
			o.ObjectId = new ObjectId(this, h);
			o.Database = this;
			objects[h] = o;
			return o.ObjectId;
		}

		internal void Appended(DBObject o)
		{
			TransactionManager.TopTransaction?.Appended.Add(o);
			Standin.CadHost.Raise(ObjectAppended, this, new ObjectEventArgs(o));
			Standin.CadHost.Invalidate();
		}

		internal void NoteModified(DBObject o)
		{
			Transaction t = TransactionManager.TopTransaction;
			if (t != null) { if (!t.ModifiedSet.Contains(o)) t.ModifiedSet.Add(o); }
			else RaiseModified(o);
		}

		internal void RaiseModified(DBObject o)
		{
			Standin.CadHost.Raise(ObjectModified, this, new ObjectEventArgs(o));
			Standin.CadHost.Invalidate();
		}

		internal IEnumerable<Entity> Entities => ((BlockTableRecord)Find(CurrentSpaceId.Handle)).Items.Select(id => Find(id.Handle)).OfType<Entity>().Where(e => !e.IsErased);
		internal string CurrentLayerName => (Find(Clayer.Handle) as LayerTableRecord)?.Name ?? "0";
		internal LayerTableRecord LayerNamed(string name) => layers.Records.FirstOrDefault(l => string.Equals(l.Name, name, StringComparison.OrdinalIgnoreCase));
	}

	public class TransactionManager
	{
		private readonly Database db;
		private readonly List<Transaction> stack = new List<Transaction>();
		internal TransactionManager(Database db) { this.db = db; }
		public Transaction StartTransaction() { var t = new Transaction(this); stack.Add(t); return t; }
		internal Transaction TopTransaction => stack.Count == 0 ? null : stack[stack.Count - 1];
		public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased = false, bool forceOpenOnLockedLayers = false) => TopTransaction?.GetObject(id, mode, openErased) ?? id.GetObject(mode, openErased);
		internal void End(Transaction t) => stack.Remove(t);
	}

	/// <summary>Objects are live; Abort (or Dispose without Commit) erases the objects appended in it.</summary>
	public class Transaction : IDisposable
	{
		private readonly TransactionManager manager;
		private bool ended;
		internal readonly List<DBObject> Appended = new List<DBObject>();
		internal readonly List<DBObject> ModifiedSet = new List<DBObject>();
		private readonly List<DBObject> opened = new List<DBObject>();
		internal Transaction(TransactionManager m) { manager = m; }
		/// <summary>
		/// The mode and forceOpenOnLockedLayers arguments are ignored in this stub, so an object
		/// opened ForRead can still be changed; AutoCAD throws eNotOpenForWrite when such an object
		/// is written to.
		/// </summary>
		public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased = false, bool forceOpenOnLockedLayers = false)
		{
			DBObject o = id.GetObject(mode, openErased);
			o.OpenCount++;
			opened.Add(o);
			return o;
		}

		/// <summary>
		/// With add true this stub does nothing, because its Abort erases every object appended
		/// inside the transaction whether or not this was called; in AutoCAD, only this call ties a
		/// new object to the transaction.
		/// </summary>
		public void AddNewlyCreatedDBObject(DBObject obj, bool add) { if (!add) obj.Erase(); }
		public void Commit()
		{
			if (ended) return;
			ended = true;
			manager.End(this);
			Transaction parent = manager.TopTransaction;
			foreach (DBObject o in ModifiedSet.Where(o => !Appended.Contains(o)))
				if (parent != null) parent.ModifiedSet.Add(o); else o.Database?.RaiseModified(o);
			if (parent != null) parent.Appended.AddRange(Appended);
			if (parent != null) parent.opened.AddRange(opened); else Close();
		}
		private void Close() { foreach (DBObject o in opened) o.OpenCount--; }
		public void Abort()
		{
			if (ended) return;
			ended = true;
			manager.End(this);
			foreach (DBObject o in Appended) o.Erase();
			Close();
		}
		public void Dispose() => Abort();
	}

	public abstract class SymbolTableRecord : DBObject
	{
		private string name = "";
		public string Name { get => name; set { name = value; Modified(); } }
	}

	public abstract class SymbolTable : DBObject, IEnumerable
	{
		internal readonly List<SymbolTableRecord> Records0 = new List<SymbolTableRecord>();
		public bool Has(string name) => Records0.Any(r => !r.IsErased && string.Equals(r.Name, name, StringComparison.OrdinalIgnoreCase));
		public ObjectId this[string name]
		{
			get
			{
				var r = Records0.FirstOrDefault(x => !x.IsErased && string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));
				if (r == null) throw new Runtime.Exception(ErrorStatus.KeyNotFound, "eKeyNotFound");
				return r.ObjectId;
			}
		}
		protected ObjectId AddRecord(SymbolTableRecord r)
		{
			if (Database == null) throw new Runtime.Exception(ErrorStatus.InvalidInput, "eNoDatabase");
			Database.Register(r);
			Records0.Add(r);
			Database.Appended(r);
			return r.ObjectId;
		}
		public IEnumerator GetEnumerator() => Records0.Select(r => r.ObjectId).ToList().GetEnumerator();
	}

	public class LayerTableRecord : SymbolTableRecord
	{
		private Color color = Color.FromColorIndex(ColorMethod.ByAci, 7);
		public Color Color
		{
			get { if (Database != null && OpenCount == 0) throw new Runtime.Exception(ErrorStatus.NotOpenForRead, "eNotOpenForRead"); return color; }
			set { color = value; Modified(); }
		}
		internal Color LayerColor => color;
		internal override string DxfName => "LAYER";
	}

	public class LayerTable : SymbolTable
	{
		public ObjectId Add(LayerTableRecord r) => AddRecord(r);
		internal IEnumerable<LayerTableRecord> Records => Records0.OfType<LayerTableRecord>().Where(r => !r.IsErased);
		internal override string DxfName => "TABLE";
	}

	public class BlockTable : SymbolTable
	{
		public ObjectId Add(BlockTableRecord r) => AddRecord(r);
		internal override string DxfName => "TABLE";
	}

	public class BlockTableRecord : SymbolTableRecord, IEnumerable
	{
		public const string ModelSpace = "*Model_Space";
		internal readonly List<ObjectId> Items = new List<ObjectId>();
		internal override string DxfName => "BLOCK_RECORD";
		public ObjectId AppendEntity(Entity e)
		{
			if (Database == null) throw new Runtime.Exception(ErrorStatus.InvalidInput, "eNoDatabase");
			Database.Register(e);
			if (e.LayerName == null) e.LayerName = Database.CurrentLayerName;
			Items.Add(e.ObjectId);
			e.OnAppended();
			Database.Appended(e);
			return e.ObjectId;
		}
		public IEnumerator GetEnumerator() => Items.Where(id => !id.IsErased).ToList().GetEnumerator();
	}

	public abstract class Entity : DBObject
	{
		internal string LayerName;
		private Color color = Color.FromColorIndex(ColorMethod.ByLayer, 256);
		public string Layer { get => LayerName ?? "0"; set { LayerName = value; Modified(); } }
		public Color Color { get => color; set { color = value; Modified(); } }
		public void TransformBy(Matrix3d m) { Transform(m); Modified(); }
		internal abstract void Transform(Matrix3d m);
		internal virtual void OnAppended() { }
		/// <summary>Stand-in: the points that outline the entity in plan, and the rings of a filled one.</summary>
		internal abstract List<Point3d> Outline { get; }
		internal virtual bool ClosedOutline => false;
		internal virtual IEnumerable<List<Point2d>> Rings => null;
	}

	public abstract class Curve : Entity
	{
		public virtual bool Closed { get; set; }
		internal override bool ClosedOutline => Closed;

		/// <summary>The true nearest point (straight segments through the outline).</summary>
		public virtual Point3d GetClosestPointTo(Point3d p, bool extend)
		{
			List<Point3d> pts = Outline;
			if (pts.Count == 0) return Point3d.Origin;
			if (pts.Count == 1) return pts[0];
			int n = ClosedOutline ? pts.Count : pts.Count - 1;
			Point3d best = pts[0];
			double bestD = double.MaxValue;
			for (int i = 0; i < n; i++)
			{
				Point3d q = Nearest(pts[i], pts[(i + 1) % pts.Count], p, extend && !ClosedOutline && pts.Count == 2);
				double d = q.DistanceTo(p);
				if (d < bestD) { bestD = d; best = q; }
			}
			return best;
		}
		internal static Point3d Nearest(Point3d a, Point3d b, Point3d p, bool unbounded)
		{
			Vector3d d = b - a;
			double l2 = d.DotProduct(d);
			if (l2 == 0) return a;
			double t = (p - a).DotProduct(d) / l2;
			if (!unbounded) t = Math.Max(0, Math.Min(1, t));
			return a + d * t;
		}
	}

	public class Line : Curve
	{
		private Point3d start, end;
		public Line(Point3d start, Point3d end) { this.start = start; this.end = end; }
		public Point3d StartPoint { get => start; set { start = value; Modified(); } }
		public Point3d EndPoint { get => end; set { end = value; Modified(); } }
		/// <summary>In the XY plane, from the X axis, 0 to 2π.</summary>
		public double Angle { get { double a = Math.Atan2(end.Y - start.Y, end.X - start.X); return a < 0 ? a + 2 * Math.PI : a; } }
		internal override string DxfName => "LINE";
		internal override List<Point3d> Outline => new List<Point3d> { start, end };
		internal override void Transform(Matrix3d m) { start = m.Apply(start); end = m.Apply(end); }
	}

	/// <summary>LWPOLYLINE: straight segments (bulges are ignored).</summary>
	public class Polyline : Curve
	{
		private readonly List<Point2d> vertices = new List<Point2d>();
		private bool closed;
		public int NumberOfVertices => vertices.Count;
		public double Elevation { get; set; }
		public override bool Closed { get => closed; set { closed = value; Modified(); } }
		/// <summary>
		/// The bulge and widths are dropped in this stub, unlike AutoCAD's Polyline, which stores
		/// them with the vertex.
		/// </summary>
		public void AddVertexAt(int index, Point2d pt, double bulge, double startWidth, double endWidth)
		{
			vertices.Insert(Math.Max(0, Math.Min(index, vertices.Count)), pt);
			Modified();
		}
		public Point3d GetPoint3dAt(int i) => new Point3d(vertices[i].X, vertices[i].Y, Elevation);
		internal override string DxfName => "LWPOLYLINE";
		internal override List<Point3d> Outline => vertices.Select(v => new Point3d(v.X, v.Y, Elevation)).ToList();
		internal override void Transform(Matrix3d m)
		{
			for (int i = 0; i < vertices.Count; i++) { Point3d p = m.Apply(new Point3d(vertices[i].X, vertices[i].Y, Elevation)); vertices[i] = new Point2d(p.X, p.Y); }
			Elevation = m.Apply(new Point3d(0, 0, Elevation)).Z;
		}
	}

	public class PolylineVertex3d : Entity
	{
		private Point3d position;
		public PolylineVertex3d(Point3d position) { this.position = position; }
		public Point3d Position { get => position; set { position = value; Modified(); } }
		internal override string DxfName => "VERTEX";
		internal override List<Point3d> Outline => new List<Point3d> { position };
		internal override void Transform(Matrix3d m) { position = m.Apply(position); }
	}

	public class Polyline3d : Curve, IEnumerable
	{
		private readonly List<PolylineVertex3d> vertices = new List<PolylineVertex3d>();
		private bool closed;
		public Polyline3d(Poly3dType type, Point3dCollection vertices, bool closed)
		{
			foreach (Point3d p in vertices) this.vertices.Add(new PolylineVertex3d(p));
			this.closed = closed;
		}
		public override bool Closed { get => closed; set { closed = value; Modified(); } }
		internal override void OnAppended() { foreach (var v in vertices) Database.Register(v); }
		public IEnumerator GetEnumerator() => vertices.Where(v => !v.IsErased).Select(v => v.ObjectId).ToList().GetEnumerator();
		internal override string DxfName => "POLYLINE";
		internal override List<Point3d> Outline => vertices.Where(v => !v.IsErased).Select(v => v.Position).ToList();
		internal override void Transform(Matrix3d m) { foreach (var v in vertices) v.Position = m.Apply(v.Position); }
	}

	public class Vertex2d : Entity
	{
		internal Point3d Position;
		internal Vertex2d(Point3d position) { Position = position; }
		internal override string DxfName => "VERTEX";
		internal override List<Point3d> Outline => new List<Point3d> { Position };
		internal override void Transform(Matrix3d m) { Position = m.Apply(Position); }
	}

	/// <summary>An old-style 2D POLYLINE in the XY plane, its vertices at its elevation.</summary>
	public class Polyline2d : Curve, IEnumerable
	{
		private readonly List<Vertex2d> vertices = new List<Vertex2d>();
		private bool closed;
		internal Polyline2d(IEnumerable<Point3d> points, bool closed)
		{
			foreach (Point3d p in points) vertices.Add(new Vertex2d(p));
			this.closed = closed;
		}
		public override bool Closed { get => closed; set { closed = value; Modified(); } }
		public Point3d VertexPosition(Vertex2d v) => v.Position;
		internal override void OnAppended() { foreach (var v in vertices) Database.Register(v); }
		public IEnumerator GetEnumerator() => vertices.Where(v => !v.IsErased).Select(v => v.ObjectId).ToList().GetEnumerator();
		internal override string DxfName => "POLYLINE";
		internal override List<Point3d> Outline => vertices.Where(v => !v.IsErased).Select(v => v.Position).ToList();
		internal override void Transform(Matrix3d m) { foreach (var v in vertices) v.Position = m.Apply(v.Position); }
	}

	public class Circle : Curve
	{
		private Point3d center;
		private double radius;
		/// <summary>
		/// The normal is ignored in this stub, so every circle lies parallel to the XY plane;
		/// AutoCAD's Circle keeps it as its Normal.
		/// </summary>
		public Circle(Point3d center, Vector3d normal, double radius) { this.center = center; this.radius = radius; }
		public Point3d Center { get => center; set { center = value; Modified(); } }
		public double Radius { get => radius; set { radius = value; Modified(); } }
		public override bool Closed { get => true; set { } }
		public override Point3d GetClosestPointTo(Point3d p, bool extend)
		{
			Vector3d d = new Vector3d(p.X - center.X, p.Y - center.Y, 0);
			if (d.Length == 0) return new Point3d(center.X + radius, center.Y, center.Z);
			return center + d.GetNormal() * radius;
		}
		internal override string DxfName => "CIRCLE";
		internal override List<Point3d> Outline
		{
			get { var l = new List<Point3d>(); for (int i = 0; i < 72; i++) { double a = i * Math.PI / 36; l.Add(new Point3d(center.X + radius * Math.Cos(a), center.Y + radius * Math.Sin(a), center.Z)); } return l; }
		}
		/// <summary>
		/// Only the centre moves in this stub, so a scaling matrix leaves the radius unchanged,
		/// unlike AutoCAD, which scales the radius as well.
		/// </summary>
		internal override void Transform(Matrix3d m) { center = m.Apply(center); }
	}

	public class DBPoint : Entity
	{
		private Point3d position;
		public DBPoint(Point3d position) { this.position = position; }
		public Point3d Position { get => position; set { position = value; Modified(); } }
		internal override string DxfName => "POINT";
		internal override List<Point3d> Outline => new List<Point3d> { position };
		internal override void Transform(Matrix3d m) { position = m.Apply(position); }
	}

	public class BlockReference : Entity
	{
		private Point3d position;
		public BlockReference(Point3d position, ObjectId blockTableRecord) { this.position = position; BlockTableRecord = blockTableRecord; }
		public Point3d Position { get => position; set { position = value; Modified(); } }
		public ObjectId BlockTableRecord { get; }
		public string Name => BlockTableRecord.IsNull ? "" : ((SymbolTableRecord)BlockTableRecord.GetObject(OpenMode.ForRead, true)).Name;
		internal override string DxfName => "INSERT";
		internal override List<Point3d> Outline => new List<Point3d> { position };
		internal override void Transform(Matrix3d m) { position = m.Apply(position); }
	}

	public struct BulgeVertex
	{
		public BulgeVertex(Point2d vertex, double bulge) { Vertex = vertex; Bulge = bulge; }
		public Point2d Vertex { get; }
		public double Bulge { get; }
	}

	public class BulgeVertexCollection : IEnumerable
	{
		private readonly List<BulgeVertex> items = new List<BulgeVertex>();
		public int Count => items.Count;
		public BulgeVertex this[int i] { get => items[i]; internal set => items[i] = value; }
		public int Add(BulgeVertex v) { items.Add(v); return items.Count - 1; }
		public IEnumerator GetEnumerator() => items.GetEnumerator();
		internal List<Point2d> Vertices => items.Select(b => b.Vertex).ToList();
	}

	/// <summary>A hatch loop: edges (line segments here) or a bulge polyline.</summary>
	public class HatchLoop
	{
		public HatchLoop(HatchLoopTypes type) { LoopType = type; }
		public HatchLoopTypes LoopType { get; }
		public Curve2dCollection Curves { get; set; }
		public BulgeVertexCollection Polyline { get; set; }
		internal List<Point2d> Vertices => Curves?.Cast<Curve2d>().Select(c => c.StartPoint).ToList() ?? Polyline?.Vertices ?? new List<Point2d>();
	}

	public class Hatch : Entity
	{
		private readonly List<HatchLoop> loops = new List<HatchLoop>();
		public int NumberOfLoops => loops.Count;
		public double Elevation { get; set; }
		/// <summary>
		/// An empty body in this stub: the pattern type and name are not stored, unlike AutoCAD's
		/// Hatch, which sets its pattern.
		/// </summary>
		public void SetHatchPattern(HatchPatternType type, string name) { }
		public HatchLoop GetLoopAt(int i) => loops[i];
		/// <summary>
		/// The edgeTypes argument is ignored in this stub, and every edge is later read through its
		/// start point, unlike AutoCAD, which uses the edge types to read each edge.
		/// </summary>
		public void AppendLoop(HatchLoopTypes type, Curve2dCollection edges, IntegerCollection edgeTypes) => AppendLoop(new HatchLoop(type) { Curves = edges });
		public void AppendLoop(HatchLoop loop) { loops.Add(loop); Modified(); }
		internal override string DxfName => "HATCH";
		internal override List<Point3d> Outline => loops.Count == 0 ? new List<Point3d>() : loops[0].Vertices.Select(v => new Point3d(v.X, v.Y, Elevation)).ToList();
		internal override bool ClosedOutline => true;
		internal override IEnumerable<List<Point2d>> Rings => loops.Select(l => l.Vertices);
		internal override void Transform(Matrix3d m)
		{
			Point2d T(Point2d p) { Point3d q = m.Apply(new Point3d(p.X, p.Y, Elevation)); return new Point2d(q.X, q.Y); }
			foreach (HatchLoop l in loops)
			{
				var moved = new Curve2dCollection();
				foreach (Curve2d c in l.Curves ?? moved) moved.Add(new LineSegment2d(T(c.StartPoint), T(c.EndPoint)));
				if (l.Curves != null) l.Curves = moved;
				for (int i = 0; i < (l.Polyline?.Count ?? 0); i++) l.Polyline[i] = new BulgeVertex(T(l.Polyline[i].Vertex), l.Polyline[i].Bulge);
			}
		}
	}

	public class MPolygonLoop : BulgeVertexCollection { }

	public class MPolygon : Entity
	{
		private readonly List<MPolygonLoop> loops = new List<MPolygonLoop>();
		public double Elevation { get; set; }
		public MPolygonLoop GetMPolygonLoopAt(int i) => loops[i];
		/// <summary>
		/// The excludeCrossing and tolerance arguments are ignored in this stub, and the loop is
		/// stored as given, unlike AutoCAD's MPolygon, which uses them when it builds the loop.
		/// </summary>
		public void AppendMPolygonLoop(MPolygonLoop loop, bool excludeCrossing, double tolerance) { loops.Add(loop); Modified(); }
		internal override string DxfName => "MPOLYGON";
		internal override List<Point3d> Outline => loops.Count == 0 ? new List<Point3d>() : loops[0].Vertices.Select(v => new Point3d(v.X, v.Y, Elevation)).ToList();
		internal override bool ClosedOutline => true;
		internal override IEnumerable<List<Point2d>> Rings => loops.Select(l => l.Vertices);
		internal override void Transform(Matrix3d m)
		{
			foreach (MPolygonLoop l in loops)
				for (int i = 0; i < l.Count; i++) { Point3d q = m.Apply(new Point3d(l[i].Vertex.X, l[i].Vertex.Y, Elevation)); l[i] = new BulgeVertex(new Point2d(q.X, q.Y), l[i].Bulge); }
		}
	}
}
