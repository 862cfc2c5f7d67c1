// Stand-in for the host (AutoCAD Map 3D) .NET API: geometry value types (Autodesk.AutoCAD.Geometry),
// colours and transparency (Autodesk.AutoCAD.Colors) and the runtime attributes and interfaces that
// plug-ins use (Autodesk.AutoCAD.Runtime). Plain maths, written from the plug-in's calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace Autodesk.AutoCAD.Geometry
{
	public struct Point2d
	{
		public Point2d(double x, double y) { X = x; Y = y; }
		public double X { get; }
		public double Y { get; }
		public double GetDistanceTo(Point2d p) => Math.Sqrt((X - p.X) * (X - p.X) + (Y - p.Y) * (Y - p.Y));
		public static Vector2d operator -(Point2d a, Point2d b) => new Vector2d(a.X - b.X, a.Y - b.Y);
		public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0},{1})", X, Y);
	}

	public struct Vector2d
	{
		public Vector2d(double x, double y) { X = x; Y = y; }
		public double X { get; }
		public double Y { get; }
		public double Length => Math.Sqrt(X * X + Y * Y);
	}

	public struct Point3d
	{
		public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }
		public double X { get; }
		public double Y { get; }
		public double Z { get; }
		public static Point3d Origin => new Point3d(0, 0, 0);
		public double DistanceTo(Point3d p) => (this - p).Length;
		public static Vector3d operator -(Point3d a, Point3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
		public static Point3d operator +(Point3d a, Vector3d v) => new Point3d(a.X + v.X, a.Y + v.Y, a.Z + v.Z);
		public static Point3d operator -(Point3d a, Vector3d v) => new Point3d(a.X - v.X, a.Y - v.Y, a.Z - v.Z);
		/// <summary>
		/// Coordinates must match exactly in this stub, while AutoCAD's Point3d equality compares
		/// within the global tolerance.
		/// </summary>
		public static bool operator ==(Point3d a, Point3d b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
		public static bool operator !=(Point3d a, Point3d b) => !(a == b);
		public override bool Equals(object o) => o is Point3d p && p == this;
		public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() * 31) ^ (Z.GetHashCode() * 17);
		public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0},{1},{2})", X, Y, Z);
	}

	public struct Vector3d
	{
		public Vector3d(double x, double y, double z) { X = x; Y = y; Z = z; }
		public double X { get; }
		public double Y { get; }
		public double Z { get; }
		public static Vector3d ZAxis => new Vector3d(0, 0, 1);
		public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);
		public double DotProduct(Vector3d v) => X * v.X + Y * v.Y + Z * v.Z;
		public Vector3d GetNormal() { double l = Length; return l == 0 ? this : new Vector3d(X / l, Y / l, Z / l); }
		public static Vector3d operator *(Vector3d v, double k) => new Vector3d(v.X * k, v.Y * k, v.Z * k);
	}

	/// <summary>An affine 4x4 matrix, row-major.</summary>
	public struct Matrix3d
	{
		private readonly double[] m;
		private Matrix3d(double[] v) { m = v; }
		private double[] M => m ?? new double[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 };
		public static Matrix3d Identity => new Matrix3d(new double[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 });
		public static Matrix3d Displacement(Vector3d v) => new Matrix3d(new double[] { 1, 0, 0, v.X, 0, 1, 0, v.Y, 0, 0, 1, v.Z, 0, 0, 0, 1 });
		internal Point3d Apply(Point3d p)
		{
			double[] a = M;
			return new Point3d(a[0] * p.X + a[1] * p.Y + a[2] * p.Z + a[3], a[4] * p.X + a[5] * p.Y + a[6] * p.Z + a[7], a[8] * p.X + a[9] * p.Y + a[10] * p.Z + a[11]);
		}
	}

	public class Point3dCollection : IEnumerable, IDisposable
	{
		private readonly List<Point3d> items = new List<Point3d>();
		public Point3dCollection() { }
		public Point3dCollection(Point3d[] points) { items.AddRange(points); }
		public int Count => items.Count;
		public Point3d this[int i] { get => items[i]; set => items[i] = value; }
		public int Add(Point3d p) { items.Add(p); return items.Count - 1; }
		public void Clear() => items.Clear();
		public IEnumerator GetEnumerator() => items.GetEnumerator();
		/// <summary>
		/// This does nothing here; AutoCAD's collection wraps unmanaged memory that Dispose
		/// releases.
		/// </summary>
		public void Dispose() { }
		internal List<Point3d> List => items;
	}

	public class IntegerCollection : IEnumerable
	{
		private readonly List<int> items = new List<int>();
		public int Add(int v) { items.Add(v); return items.Count - 1; }
		public IEnumerator GetEnumerator() => items.GetEnumerator();
	}

	public abstract class Curve2d
	{
		public abstract Point2d StartPoint { get; }
		public abstract Point2d EndPoint { get; }
		public abstract double GetDistanceTo(Point2d p);
	}

	public class LineSegment2d : Curve2d
	{
		private readonly Point2d a, b;
		public LineSegment2d(Point2d start, Point2d end) { a = start; b = end; }
		public override Point2d StartPoint => a;
		public override Point2d EndPoint => b;
		public override double GetDistanceTo(Point2d p)
		{
			Vector2d d = b - a;
			double l2 = d.X * d.X + d.Y * d.Y;
			double t = l2 == 0 ? 0 : Math.Max(0, Math.Min(1, ((p.X - a.X) * d.X + (p.Y - a.Y) * d.Y) / l2));
			return p.GetDistanceTo(new Point2d(a.X + t * d.X, a.Y + t * d.Y));
		}
	}

	public class Curve2dCollection : IEnumerable
	{
		private readonly List<Curve2d> items = new List<Curve2d>();
		public int Count => items.Count;
		public Curve2d this[int i] => items[i];
		public int Add(Curve2d c) { items.Add(c); return items.Count - 1; }
		public IEnumerator GetEnumerator() => items.GetEnumerator();
	}
}

namespace Autodesk.AutoCAD.Colors
{
	public enum ColorMethod { ByBlock = 0xC1, ByLayer = 0xC0, ByColor = 0xC2, ByAci = 0xC3 }

	public enum TransparencyMethod { ByLayer = 0, ByAlpha = 2 }

	public struct Transparency
	{
		public Transparency(byte alpha) { Alpha = alpha; TransparencyMethod = TransparencyMethod.ByAlpha; }
		public Transparency(TransparencyMethod method) { Alpha = 255; TransparencyMethod = method; }
		public byte Alpha { get; }
		public TransparencyMethod TransparencyMethod { get; }
	}

	public struct EntityColor
	{
		private readonly bool set;
		public EntityColor(byte red, byte green, byte blue) { Red = red; Green = green; Blue = blue; set = true; }
		public byte Red { get; }
		public byte Green { get; }
		public byte Blue { get; }
		internal bool IsSet => set;

		/// <summary>The RGB of an AutoCAD Colour Index as 0x00RRGGBB, computed: 1-6 the full hues 60 degrees apart,
		/// 8 and 9 greys, 10-249 rows of 10 per hue 15 degrees apart (odd entries pale, darker along the row),
		/// 250-255 greys, else white.</summary>
		public static int LookUpRgb(byte aci)
		{
			double hue = (aci / 10 - 1) * 15, sat = aci % 2 == 0 ? 1 : 0.5, v = new[] { 1, 1, 0.8, 0.8, 0.6, 0.6, 0.5, 0.5, 0.3, 0.3 }[aci % 10];
			if (aci >= 1 && aci <= 6) { hue = (aci - 1) * 60; sat = v = 1; }
			else if (aci < 10 || aci >= 250) { sat = 0; v = (aci == 8 ? 128 : aci == 9 ? 192 : aci >= 250 && aci < 255 ? 51 + (aci - 250) * 41 : 255) / 255.0; }
			int F(int n) { double k = (n + hue / 60) % 6; return (int)Math.Round((v - v * sat * Math.Max(0, Math.Min(1, Math.Min(k, 4 - k)))) * 255); }
			return (F(5) << 16) | (F(3) << 8) | F(1);
		}
	}

	public sealed class Color
	{
		private Color(ColorMethod method, short index, byte r, byte g, byte b) { ColorMethod = method; ColorIndex = index; Red = r; Green = g; Blue = b; }
		public ColorMethod ColorMethod { get; }
		/// <summary>256 by layer, 0 by block; 7 for a true colour (the nearest is not computed).</summary>
		public short ColorIndex { get; }
		public byte Red { get; }
		public byte Green { get; }
		public byte Blue { get; }
		public static Color FromRgb(byte r, byte g, byte b) => new Color(ColorMethod.ByColor, 7, r, g, b);
		public static Color FromColorIndex(ColorMethod method, short index)
		{
			if (method == ColorMethod.ByLayer || index == 256) return new Color(ColorMethod.ByLayer, 256, 255, 255, 255);
			if (method == ColorMethod.ByBlock || index == 0) return new Color(ColorMethod.ByBlock, 0, 255, 255, 255);
			int rgb = EntityColor.LookUpRgb((byte)index);
			return new Color(ColorMethod.ByAci, index, (byte)(rgb >> 16), (byte)(rgb >> 8), (byte)rgb);
		}
		public System.Drawing.Color ColorValue => System.Drawing.Color.FromArgb(Red, Green, Blue);
		public override string ToString() => ColorMethod == ColorMethod.ByColor ? $"{Red},{Green},{Blue}" : ColorMethod == ColorMethod.ByAci ? ColorIndex.ToString() : ColorMethod.ToString();
	}
}

namespace Autodesk.AutoCAD.Runtime
{
	[Flags]
	public enum CommandFlags { Modal = 0, Session = 2097152 }

	[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
	public sealed class CommandMethodAttribute : Attribute
	{
		/// <summary>
		/// The group name and flags are dropped in this stub; AutoCAD's attribute keeps them as
		/// properties that govern how the command is registered.
		/// </summary>
		public CommandMethodAttribute(string groupName, string globalName, CommandFlags flags) { GlobalName = globalName; }
		public string GlobalName { get; }
	}

	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	public sealed class CommandClassAttribute : Attribute
	{
		public CommandClassAttribute(Type type) { Type = type; }
		public Type Type { get; }
	}


	public interface IExtensionApplication
	{
		void Initialize();
		void Terminate();
	}

	public enum ErrorStatus { InvalidInput = 5, KeyNotFound = 15, WasErased = 3, NullObjectId = 4, NotOpenForRead = 79 }

	public class Exception : System.Exception
	{
		public Exception(ErrorStatus status, string message) : base(message) { ErrorStatus = status; }
		public ErrorStatus ErrorStatus { get; }
	}

	public class RXClass
	{
		internal RXClass(string dxfName) { DxfName = dxfName; }
		public string DxfName { get; }
	}

	public abstract class RXObject : IDisposable
	{
		/// <summary>
		/// This is empty in this stub, whereas AutoCAD's wrapper objects release their native
		/// object on Dispose.
		/// </summary>
		public virtual void Dispose() { }
	}

}
