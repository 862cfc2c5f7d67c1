// Stand-in for the panorama web-client SDK: the plain data types (Coordinate, PanoramaPhoto,
// PanoramaCoverage, Options, LegendParameters, MeasureProperties), the container interface, and
// the event types with their handler delegate. Written from the plug-in's calls only.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Orbit
{
	public interface OrbitWebClientContainer
	{
		void ProcessOrbitReady(OrbitWebClient orbit);
	}

	public delegate void OrbitEventHandler<T>(OrbitWebClient owc, T e);

	public class Coordinate
	{
		public double x, y, z;
		public Coordinate(double x, double y, double z) { this.x = x; this.y = y; this.z = z; }
		public override string ToString() =>
			string.Format(CultureInfo.InvariantCulture, "({0} {1} {2})", x, y, z);
	}

	public class PanoramaPhoto
	{
		public string PhotoId { get; internal set; }
		public Coordinate Location { get; internal set; }
		public string LocationCRS { get; internal set; }
	}

	public class PanoramaCoverage
	{
		public string LabelName { get; internal set; }
		public List<List<Coordinate>> Paths { get; internal set; }
	}

	public class Options { }

	/// <summary>How a WKT layer is drawn; the stand-in keeps the fill colour only.</summary>
	public class LegendParameters
	{
		public string FillColor { get; private set; }
		public void SetFillColor(string color) { FillColor = color; }
		public void SetLineColor(string color) { }
		public void SetSymbolURL(string url) { }
		public void SetSymbolVisibility(bool visible) { }
	}

	/// <summary>A measurement's values, computed in the publication's CRS; -1 where one does not
	/// apply. Typed points are exact: errors are 0.</summary>
	public class MeasureProperties
	{
		private readonly Dictionary<string, object> properties = new Dictionary<string, object>();

		internal MeasureProperties(string mode, List<Coordinate> given, List<Coordinate> metric)
		{
			properties["coordinates"] = given;
			int n = metric.Count;
			if (n > 0) properties["errorXYZ"] = properties["errorXY"] = properties["errorZ"] = 0.0;
			if (mode == "point")
			{
				if (n > 0) properties["coordinate"] = given[0];
				return;
			}
			bool closed = mode == "area" && n >= 3;
			double lenXY = 0, lenXYZ = 0;
			for (int i = 1; i < n + (closed ? 1 : 0); i++)
			{
				Coordinate a = metric[i - 1], b = metric[i % n];
				double dx = b.x - a.x, dy = b.y - a.y, dz = b.z - a.z;
				lenXY += Math.Sqrt(dx * dx + dy * dy);
				lenXYZ += Math.Sqrt(dx * dx + dy * dy + dz * dz);
			}
			properties["lengthXY"] = lenXY;
			properties["lengthXYZ"] = lenXYZ;
			if (mode == "line" && n > 0) properties["height"] = Math.Abs(metric[n - 1].z - metric[0].z);
			if (mode == "area")
			{
				// The vector area of the ring: its z part is the plane area.
				double sx = 0, sy = 0, sz = 0;
				for (int i = 0; i < n && n >= 3; i++)
				{
					Coordinate a = metric[i], b = metric[(i + 1) % n];
					sx += (a.y - b.y) * (a.z + b.z);
					sy += (a.z - b.z) * (a.x + b.x);
					sz += (a.x - b.x) * (a.y + b.y);
				}
				properties["areaXY"] = Math.Abs(sz) / 2;
				properties["areaXYZ"] = Math.Sqrt(sx * sx + sy * sy + sz * sz) / 2;
			}
		}

		private double Value(string name) => properties.TryGetValue(name, out object v) ? (double)v : -1;

		public Coordinate GetCoordinate() => properties.TryGetValue("coordinate", out object c) ? (Coordinate)c : null;
		public List<Coordinate> GetCoordinates() => (List<Coordinate>)properties["coordinates"];
		public double GetErrorXYZ() => Value("errorXYZ");
		public double GetErrorXY() => Value("errorXY");
		public double GetErrorZ() => Value("errorZ");
		public double GetLengthXY() => Value("lengthXY");
		public double GetLengthXYZ() => Value("lengthXYZ");
		public double GetHeight() => Value("height");
		public double GetAreaXY() => Value("areaXY");
		public double GetAreaXYZ() => Value("areaXYZ");
		public Dictionary<string, object> GetProperties() => properties;
	}

	/// <summary>The licence check's answer: the stand-in never grants one.</summary>
	public class CheckLicenseEvent
	{
		public bool IsGranted() => false;
		public bool IsRevoked() => true;
		public int GetStatusCode() => 403;
		public string GetLicenseType() => "none";
		public string[] GetLicenseModules() => new string[0];
	}

	public class LoadPublicationEvent
	{
		private readonly bool success;
		private readonly string publication;
		internal LoadPublicationEvent(bool success, string publication)
		{ this.success = success; this.publication = publication; }
		public bool IsSuccess() => success;
		public string GetPublication() => publication;
	}

	public class PanoramaViewerEvent
	{
		private readonly string viewerId;
		internal PanoramaViewerEvent(string viewerId) { this.viewerId = viewerId; }
		public string GetViewerId() => viewerId;
	}

	public class OpenPanoramaViewerEvent : PanoramaViewerEvent { internal OpenPanoramaViewerEvent(string id) : base(id) { } }
	public class ClosePanoramaViewerEvent : PanoramaViewerEvent { internal ClosePanoramaViewerEvent(string id) : base(id) { } }
	public class UpdatePanoramaViewerSnapshotEvent : PanoramaViewerEvent { internal UpdatePanoramaViewerSnapshotEvent(string id) : base(id) { } }

	public class AddPanoramaViewerEvent { }

	public class ChangePanoramaViewerPhotoEvent : PanoramaViewerEvent
	{
		private readonly PanoramaPhoto photo;
		internal ChangePanoramaViewerPhotoEvent(string id, PanoramaPhoto photo) : base(id) { this.photo = photo; }
		public PanoramaPhoto GetPanoramaPhoto() => photo;
	}

	public class ChangePanoramaViewerStateEvent : PanoramaViewerEvent
	{
		private readonly double pan, fov;
		internal ChangePanoramaViewerStateEvent(string id, double pan, double fov) : base(id)
		{ this.pan = pan; this.fov = fov; }
		public double GetPan() => pan;
		public double GetTilt() => 0;
		public double GetFOV() => fov;
	}

	public class MeasureEvent : PanoramaViewerEvent
	{
		private readonly string mode;
		private readonly MeasureProperties properties;
		internal MeasureEvent(string id, string mode, MeasureProperties properties) : base(id)
		{ this.mode = mode; this.properties = properties; }
		public string GetMode() => mode;
		public MeasureProperties GetProperties() => properties;
	}

	public class MeasureStartEvent : MeasureEvent { internal MeasureStartEvent(string id, string mode) : base(id, mode, null) { } }
	public class MeasureStopEvent : MeasureEvent { internal MeasureStopEvent(string id, string mode) : base(id, mode, null) { } }
	public class MeasureClearEvent : MeasureEvent { internal MeasureClearEvent(string id, string mode) : base(id, mode, null) { } }
	public class MeasureUpdateEvent : MeasureEvent { internal MeasureUpdateEvent(string id, string mode, MeasureProperties p) : base(id, mode, p) { } }
	public class MeasureCompleteEvent : MeasureEvent { internal MeasureCompleteEvent(string id, string mode, MeasureProperties p) : base(id, mode, p) { } }

	public class SearchEvent<T>
	{
		private readonly int requestId;
		private readonly List<T> list;
		private readonly string fault;
		internal SearchEvent(int requestId, List<T> list, string fault)
		{ this.requestId = requestId; this.list = list; this.fault = fault; }
		public int GetRequestIdentifier() => requestId;
		public bool IsSuccess() => fault == null;
		public List<T> GetList() => list;
		public string GetFault() => fault;
	}

	public class SearchPhotoPositionsEvent : SearchEvent<PanoramaPhoto>
	{ internal SearchPhotoPositionsEvent(int id, List<PanoramaPhoto> l, string fault) : base(id, l, fault) { } }
	public class SearchCoveragesEvent : SearchEvent<PanoramaCoverage>
	{ internal SearchCoveragesEvent(int id, List<PanoramaCoverage> l, string fault) : base(id, l, fault) { } }
}
