// Stand-in for the host (AutoCAD Map 3D) .NET API: transient graphics (Autodesk.AutoCAD.GraphicsInterface):
// Drawable, Transient, TransientManager (one per document), traits and the world-draw geometry, which paints
// on the stand-in's drawing view and records every primitive drawn (Standin.Primitive) for tests.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Color = System.Drawing.Color;

namespace Autodesk.AutoCAD.GraphicsInterface
{
	public enum TransientDrawingMode { Main = 3 }
	public enum FillType { FillAlways = 1, FillNever = 2 }

	public abstract class Drawable : RXObject
	{
		protected abstract int SubSetAttributes(DrawableTraits traits);
		protected abstract bool SubWorldDraw(WorldDraw wd);
		protected abstract void SubViewportDraw(ViewportDraw vd);
		internal int CallSetAttributes(DrawableTraits t) => SubSetAttributes(t);
		internal bool CallWorldDraw(WorldDraw wd) => SubWorldDraw(wd);
		internal void CallViewportDraw(ViewportDraw vd) => SubViewportDraw(vd);
	}

	public abstract class Transient : Drawable
	{
			public static Drawable CapturedDrawable { get; set; }
	}

	public class SubEntityTraits
	{
		public EntityColor TrueColor { get; set; }
		public short Color { get; set; } = 256;
		public FillType FillType { get; set; } = FillType.FillNever;
		public Transparency Transparency { get; set; } = new Transparency(TransparencyMethod.ByLayer);
		public LineWeight LineWeight { get; set; } = LineWeight.ByLayer;
		public bool Sectionable { get; set; }
		public double Thickness { get; set; }
	}

	public class DrawableTraits : SubEntityTraits { }

	public class FontDescriptor
	{
		/// <summary>
		/// Every argument is ignored here, so text always paints in Arial whatever typeface is
		/// asked for; AutoCAD uses the described font.
		/// </summary>
		public FontDescriptor(string typeface, bool bold, bool italic, int charset, int pitchAndFamily) { }
	}

	public class TextStyle
	{
		public FontDescriptor Font { get; set; }
		public double TextSize { get; set; } = 1;
	}

	/// <summary>Paints on the view with the current traits and records each call as a Standin.Primitive.</summary>
	public class WorldGeometry
	{
		private readonly Standin.Canvas canvas;
		private readonly SubEntityTraits traits;
		private readonly Drawable owner;
		internal WorldGeometry(Standin.Canvas canvas, SubEntityTraits traits, Drawable owner) { this.canvas = canvas; this.traits = traits; this.owner = owner; }

		private bool Draw(string kind, IEnumerable<Point3d> pts, bool fillable, double radius = 0, string text = null, double height = 0)
		{
			var p = new Standin.Primitive
			{
				Kind = kind, Points = pts.ToArray(), Drawable = owner, Color = Standin.Canvas.ColorOf(traits), Radius = radius, Text = text, Height = height,
				Filled = fillable && traits.FillType == FillType.FillAlways, LineWeight = traits.LineWeight
			};
			canvas.Primitives.Add(p);
			canvas.Paint(p);
			return false;
		}

		/// <summary>
		/// The normal is ignored and the circle is always painted in the view plane, unlike
		/// AutoCAD, which draws it in the plane the normal defines.
		/// </summary>
		public bool Circle(Point3d center, double radius, Vector3d normal) => Draw("Circle", new[] { center }, true, radius);
		public bool Polyline(Point3dCollection points, Vector3d normal, IntPtr subEntityMarkers) => Draw("Polyline", points.List, false);
		public bool Polygon(Point3dCollection points) => Draw("Polygon", points.List, true);
		/// <summary>
		/// Normal, direction and raw are ignored, so text always runs horizontally and is painted
		/// as given, whereas AutoCAD orients it along the direction vector.
		/// </summary>
		public bool Text(Point3d position, Vector3d normal, Vector3d direction, string message, bool raw, TextStyle textStyle) =>
			Draw("Text", new[] { position }, false, 0, message, textStyle?.TextSize ?? 1);
	}

	public class WorldDraw
	{
		internal WorldDraw(Standin.Canvas canvas, SubEntityTraits traits, Drawable owner) { SubEntityTraits = traits; Geometry = new WorldGeometry(canvas, traits, owner); }
		public WorldGeometry Geometry { get; }
		public SubEntityTraits SubEntityTraits { get; }
	}

	public class ViewportDraw : WorldDraw
	{
		internal ViewportDraw(Standin.Canvas canvas, SubEntityTraits traits, Drawable owner) : base(canvas, traits, owner) { }
	}

	/// <summary>One per document; CurrentTransientManager is the active document's.</summary>
	public class TransientManager
	{
		private static readonly TransientManager detached = new TransientManager();
		internal List<Drawable> Transients { get; } = new List<Drawable>();

		public static TransientManager CurrentTransientManager =>
			Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument?.TransientManager ?? detached;

		public bool AddTransient(Drawable d, TransientDrawingMode mode, int subDrawingMode, IntegerCollection viewportNumbers)
		{
			if (d == null || Transients.Contains(d)) return false;
			Transients.Add(d);
			Standin.CadHost.Invalidate();
			return true;
		}
		public bool EraseTransient(Drawable d, IntegerCollection viewportNumbers)
		{
			Standin.CadHost.Invalidate();
			return Transients.Remove(d);
		}
		public void UpdateTransient(Drawable d, IntegerCollection viewportNumbers) => Standin.CadHost.Invalidate();
	}
}

namespace Standin
{
	using Autodesk.AutoCAD.GraphicsInterface;

	/// <summary>One primitive drawn by a transient (stand-in only, for tests): its kind is "Circle", "Polyline",
	/// "Polygon" or "Text"; its colour has the transparency applied; Drawable is the transient that drew it.</summary>
	public class Primitive
	{
		public string Kind { get; set; }
		public Point3d[] Points { get; set; }
		public double Radius { get; set; }
		public string Text { get; set; }
		public double Height { get; set; }
		public Color Color { get; set; }
		public bool Filled { get; set; }
		public LineWeight LineWeight { get; set; }
		public object Drawable { get; set; }
	}

	/// <summary>The drawing view's mapping from world to pixels, and the painting of primitives.</summary>
	internal class Canvas
	{
		internal readonly List<Primitive> Primitives = new List<Primitive>();
		private readonly Graphics g;
		internal Canvas(Graphics g, Point3d center, double viewSize, int width, int height)
		{
			this.g = g; Center = center; Scale = height / (viewSize <= 0 ? 1 : viewSize); Width = width; Height = height;
		}
		private Point3d Center { get; }
		private int Width { get; }
		internal int Height { get; }
		internal double Scale { get; }
		internal PointF ToPixel(Point3d p) => new PointF((float)(Width / 2.0 + (p.X - Center.X) * Scale), (float)(Height / 2.0 - (p.Y - Center.Y) * Scale));
		internal PointF ToPixel(Point2d p) => ToPixel(new Point3d(p.X, p.Y, 0));
		internal Point3d ToWorld(float x, float y) => new Point3d(Center.X + (x - Width / 2.0) / Scale, Center.Y - (y - Height / 2.0) / Scale, 0);

		internal static Color ColorOf(SubEntityTraits t)
		{
			int a = t.Transparency.TransparencyMethod == TransparencyMethod.ByAlpha ? t.Transparency.Alpha : 255;
			if (t.TrueColor.IsSet) return Color.FromArgb(a, t.TrueColor.Red, t.TrueColor.Green, t.TrueColor.Blue);
			int rgb = EntityColor.LookUpRgb((byte)(t.Color > 0 && t.Color < 256 ? t.Color : 7));
			return Color.FromArgb(a, Color.FromArgb(rgb));
		}

		internal void Paint(Primitive p)
		{
			if (g == null) return;
			float w = p.LineWeight > 0 ? Math.Max(1f, (int)p.LineWeight / 25f) : 1f;
			using (var pen = new Pen(p.Color, w))
			using (var brush = new SolidBrush(p.Color))
			{
				switch (p.Kind)
				{
					case "Circle":
						PointF c = ToPixel(p.Points[0]);
						float r = (float)(p.Radius * Scale);
						if (p.Filled) g.FillEllipse(brush, c.X - r, c.Y - r, 2 * r, 2 * r);
						else g.DrawEllipse(pen, c.X - r, c.Y - r, 2 * r, 2 * r);
						break;
					case "Polyline":
					case "Polygon":
						PointF[] pts = p.Points.Select(ToPixel).ToArray();
						if (pts.Length < 2) break;
						if (p.Kind == "Polygon" && p.Filled && pts.Length > 2) g.FillPolygon(brush, pts);
						else if (p.Kind == "Polygon") g.DrawPolygon(pen, pts);
						else g.DrawLines(pen, pts);
						break;
					case "Text":
						float size = (float)Math.Max(4, Math.Min(200, p.Height * Scale));
						using (var f = new Font("Arial", size, GraphicsUnit.Pixel))
						{
							PointF at = ToPixel(p.Points[0]);
							g.DrawString(p.Text ?? "", f, brush, at.X, at.Y - size);
						}
						break;
				}
			}
		}

		/// <summary>Calls SubSetAttributes then SubWorldDraw (and SubViewportDraw when that returns false).</summary>
		internal void DrawTransient(Drawable d)
		{
			var traits = new DrawableTraits();
			d.CallSetAttributes(traits);
			if (!d.CallWorldDraw(new WorldDraw(this, traits, d)))
				d.CallViewportDraw(new ViewportDraw(this, traits, d));
		}
	}
}
