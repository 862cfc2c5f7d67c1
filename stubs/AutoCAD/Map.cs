// Stand-in for the host (AutoCAD Map 3D): its map API (Autodesk.Gis.Map.Platform.AcMapMap, the active
// drawing's map: coordinate system set by MAPCSASSIGN, view scale) and its coordinate-system API
// (OSGeo.MapGuide: factory, catalog, dictionary, coordinate system, transform, coordinate). The catalog is
// Standin.EpsgCatalog (EPSG 4326, 3857, WGS 84 UTM zones); ProjNET does the maths.
using System;
using ProjNet.CoordinateSystems;
using ProjNet.CoordinateSystems.Transformations;
using Standin;

namespace Autodesk.Gis.Map.Platform
{
	public class AcMapMap
	{
		internal string Wkt = "";

		public static AcMapMap GetCurrentMap() =>
			Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument?.Map
			?? throw new InvalidOperationException("No active drawing");

		/// <summary>The WKT set by MAPCSASSIGN, or "".</summary>
		public string GetMapSRS() => Wkt ?? "";

		/// <summary>The catalog id (e.g. "UTM84-31N", "LL84"), or "".</summary>
		public string GetCoordinateSystemId() => string.IsNullOrEmpty(Wkt) ? "" : CsCodes.IdOf(EpsgCatalog.CodeOf(Wkt));

		/// <summary>VIEWSIZE over the view's height on screen (96 pixels to the inch), drawing units in metres.</summary>
		public double GetViewScale()
		{
			double size = Convert.ToDouble(Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("VIEWSIZE"));
			var screen = (Autodesk.AutoCAD.Geometry.Point2d)Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("SCREENSIZE");
			return size / (screen.Y / 96.0 * 0.0254);
		}
	}
}

namespace Standin
{
	/// <summary>MapGuide-style catalog ids for the EPSG codes of the catalog.</summary>
	internal static class CsCodes
	{
		internal static string IdOf(int epsg)
		{
			if (epsg == 4326) return "LL84";
			if (epsg == 3857) return "WGS84.PseudoMercator";
			if (epsg >= 32601 && epsg <= 32660) return "UTM84-" + (epsg - 32600) + "N";
			if (epsg >= 32701 && epsg <= 32760) return "UTM84-" + (epsg - 32700) + "S";
			throw new OSGeo.MapGuide.MgCoordinateSystemConversionFailedException("No catalog id for EPSG " + epsg);
		}

		/// <summary>The EPSG code of a catalog id made by IdOf.</summary>
		internal static int EpsgOf(string id)
		{
			int code = id == "LL84" ? 4326 : id == "WGS84.PseudoMercator" ? 3857 : 0;
			if (id.StartsWith("UTM84-") && int.TryParse(id.Substring(6, id.Length - 7), out int zone)) code = (id.EndsWith("N") ? 32600 : 32700) + zone;
			if (EpsgCatalog.Get(code) == null) throw new OSGeo.MapGuide.MgCoordinateSystemLoadFailedException("Unknown coordinate system: " + id);
			return code;
		}
	}
}

namespace OSGeo.MapGuide
{
	public class MgException : Exception { public MgException(string message) : base(message) { } }
	public class MgCoordinateSystemConversionFailedException : MgException { public MgCoordinateSystemConversionFailedException(string m) : base(m) { } }
	public class MgCoordinateSystemLoadFailedException : MgException { public MgCoordinateSystemLoadFailedException(string m) : base(m) { } }

	public class MgCoordinate
	{
		internal MgCoordinate(double x, double y, double z) { X = x; Y = y; Z = z; }
		public double X { get; }
		public double Y { get; }
		public double Z { get; }
	}

	public class MgCoordinateSystem
	{
		internal MgCoordinateSystem(CoordinateSystem cs) { Cs = cs; }
		internal CoordinateSystem Cs { get; }
		public override string ToString() => Cs.WKT;
	}

	public class MgCoordinateSystemTransform
	{
		private readonly MathTransform transform;
		internal MgCoordinateSystemTransform(MgCoordinateSystem source, MgCoordinateSystem target)
		{
			transform = new CoordinateTransformationFactory().CreateFromCoordinateSystems(source.Cs, target.Cs).MathTransform;
		}
		/// <summary>X and Y through ProjNET; Z is kept (both systems are on WGS 84).</summary>
		public MgCoordinate Transform(double x, double y, double z)
		{
			double[] r = transform.Transform(new[] { x, y });
			return new MgCoordinate(r[0], r[1], z);
		}
	}

	public class MgCoordinateSystemDictionary
	{
		public MgCoordinateSystem GetCoordinateSystem(string csCode)
		{
			return new MgCoordinateSystem(EpsgCatalog.Get(CsCodes.EpsgOf(csCode)));
		}
	}

	public class MgCoordinateSystemCatalog
	{
		public MgCoordinateSystemDictionary GetCoordinateSystemDictionary() => new MgCoordinateSystemDictionary();
	}

	public class MgCoordinateSystemFactory
	{
		/// <summary>Through the WKT's EPSG AUTHORITY code: ProjNET 2.0's UTM WKT does not re-parse.</summary>
		public MgCoordinateSystem Create(string wkt) => new MgCoordinateSystem(EpsgCatalog.Get(WktCode(wkt)));

		public MgCoordinateSystemCatalog GetCatalog() => new MgCoordinateSystemCatalog();
		public MgCoordinateSystemTransform GetTransform(MgCoordinateSystem source, MgCoordinateSystem target) => new MgCoordinateSystemTransform(source, target);

		public string ConvertWktToCoordinateSystemCode(string wkt) => CsCodes.IdOf(WktCode(wkt));
		public int ConvertWktToEpsgCode(string wkt) => WktCode(wkt);
		public string ConvertEpsgCodeToWkt(int code)
		{
			if (EpsgCatalog.Get(code) == null) throw new MgCoordinateSystemConversionFailedException("EPSG code not in catalog: " + code);
			return EpsgCatalog.WktOf(code);
		}

		private static int WktCode(string wkt)
		{
			int code = EpsgCatalog.CodeOf(wkt);
			if (code <= 0 || EpsgCatalog.Get(code) == null)
				throw new MgCoordinateSystemConversionFailedException("WKT has no catalog EPSG code");
			return code;
		}
	}
}
