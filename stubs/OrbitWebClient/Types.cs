// Stand-in for the panorama web-client SDK: the plain data types (Coordinate, PanoramaPhoto,
// PanoramaCoverage, Options, LegendParameters, MeasureProperties), the container interface, and
// the event types with their handler delegate. Written from the plug-in's calls only.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Orbit
{
    /// <summary>What hosts the client: told once the client is ready for calls.</summary>
    public interface OrbitWebClientContainer
    {
        void ProcessOrbitReady(OrbitWebClient orbit);
    }

    /// <summary>The handler of every client event: the client that raised it and the event.</summary>
    public delegate void OrbitEventHandler<T>(OrbitWebClient owc, T e);

    /// <summary>A point, in the CRS of the call that gave it.</summary>
    public class Coordinate
    {
        public double x, y, z;
        public Coordinate() { }
        public Coordinate(double x, double y, double z) { this.x = x; this.y = y; this.z = z; }
        public override string ToString() =>
            string.Format(CultureInfo.InvariantCulture, "({0} {1} {2})", x, y, z);
    }

    /// <summary>One photo of the publication. Location is in LocationCRS, the client's current CRS
    /// when the photo was handed out.</summary>
    public class PanoramaPhoto
    {
        public string PhotoId { get; internal set; }
        public string Label { get; internal set; }
        public Coordinate Location { get; internal set; }
        public string LocationCRS { get; internal set; }
        public override string ToString() => PhotoId + " " + Location + " EPSG:" + LocationCRS;
    }

    /// <summary>The area one project label covers: paths of points in the client's current CRS.</summary>
    public class PanoramaCoverage
    {
        public string LabelName { get; internal set; }
        public List<List<Coordinate>> Paths { get; internal set; }
        public override string ToString() =>
            LabelName + ": " + Paths.Count + " path(s), " + Paths.Sum(p => p.Count) + " point(s)";
    }

    /// <summary>Options of a viewer opening. The stand-in takes none into account.</summary>
    public class Options { }

    /// <summary>How a WKT layer is drawn; colours are "R.G.B" text. The stand-in only stores it.</summary>
    public class LegendParameters
    {
        public string FillColor { get; private set; }
        public string LineColor { get; private set; }
        public string SymbolURL { get; private set; }
        public bool SymbolVisibility { get; private set; }
        public void SetFillColor(string color) { FillColor = color; }
        public void SetLineColor(string color) { LineColor = color; }
        public void SetSymbolURL(string url) { SymbolURL = url; }
        public void SetSymbolVisibility(bool visible) { SymbolVisibility = visible; }
    }

    /// <summary>
    /// A measurement's values. Coordinates are in the client's current CRS; lengths, height and
    /// areas are computed in the publication's CRS (metres for a projected one). A value that does
    /// not apply to the mode is -1: a point has only its coordinate (and errors), a line its lengths
    /// and height (|last z - first z|), an area its perimeter lengths and areas (XY: the plane
    /// area; XYZ: the area of the 3D ring). Typed points are exact, so the errors are 0.
    /// GetProperties holds the names of the values that apply, e.g. "areaXYZ" for an area.
    /// </summary>
    public class MeasureProperties
    {
        private readonly List<Coordinate> coordinates;
        private readonly Coordinate coordinate;
        private readonly double errXYZ = -1, errXY = -1, errZ = -1, lenXY = -1, lenXYZ = -1, height = -1, areaXY = -1, areaXYZ = -1;
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        /// <param name="mode">"point", "line" or "area".</param>
        /// <param name="given">The points as given, in the current CRS.</param>
        /// <param name="metric">The same points in the CRS the values are computed in.</param>
        internal MeasureProperties(string mode, List<Coordinate> given, List<Coordinate> metric)
        {
            coordinates = given;
            properties["coordinates"] = given;
            int n = metric.Count;
            if (n > 0) errXYZ = errXY = errZ = 0;
            if (mode == "point")
            {
                coordinate = n > 0 ? given[0] : null;
                if (coordinate != null) properties["coordinate"] = coordinate;
            }
            else
            {
                bool closed = mode == "area" && n >= 3;
                lenXY = lenXYZ = 0;
                for (int i = 1; i < n + (closed ? 1 : 0); i++)
                {
                    Coordinate a = metric[i - 1], b = metric[i % n];
                    double dx = b.x - a.x, dy = b.y - a.y, dz = b.z - a.z;
                    lenXY += Math.Sqrt(dx * dx + dy * dy);
                    lenXYZ += Math.Sqrt(dx * dx + dy * dy + dz * dz);
                }
                if (mode == "line" && n > 0) height = Math.Abs(metric[n - 1].z - metric[0].z);
                if (mode == "area")
                {
                    double sx = 0, sy = 0, sz = 0;
                    for (int i = 0; i < n && n >= 3; i++)
                    {
                        Coordinate a = metric[i], b = metric[(i + 1) % n];
                        sx += (a.y - b.y) * (a.z + b.z);
                        sy += (a.z - b.z) * (a.x + b.x);
                        sz += (a.x - b.x) * (a.y + b.y);
                    }
                    areaXY = Math.Abs(sz) / 2;
                    areaXYZ = Math.Sqrt(sx * sx + sy * sy + sz * sz) / 2;
                }
            }
            Put("errorXYZ", errXYZ); Put("errorXY", errXY); Put("errorZ", errZ);
            Put("lengthXY", lenXY); Put("lengthXYZ", lenXYZ); Put("height", height);
            Put("areaXY", areaXY); Put("areaXYZ", areaXYZ);
        }

        private void Put(string name, double value) { if (value >= 0) properties[name] = value; }

        public Coordinate GetCoordinate() => coordinate;
        public List<Coordinate> GetCoordinates() => coordinates;
        public double GetErrorXYZ() => errXYZ;
        public double GetErrorXY() => errXY;
        public double GetErrorZ() => errZ;
        public double GetLengthXY() => lenXY;
        public double GetLengthXYZ() => lenXYZ;
        public double GetHeight() => height;
        public double GetAreaXY() => areaXY;
        public double GetAreaXYZ() => areaXYZ;
        public Dictionary<string, object> GetProperties() => properties;
    }

    // ---- Events ----

    /// <summary>The licence check's answer. The stand-in never grants one.</summary>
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
        private readonly string publication, message;
        internal LoadPublicationEvent(bool success, string publication, string message)
        { this.success = success; this.publication = publication; this.message = message; }
        public bool IsSuccess() => success;
        public string GetPublication() => publication;
        public string GetMessage() => message;
    }

    /// <summary>An event about one viewer.</summary>
    public class PanoramaViewerEvent
    {
        private readonly string viewerId;
        internal PanoramaViewerEvent(string viewerId) { this.viewerId = viewerId; }
        public string GetViewerId() => viewerId;
    }

    public class OpenPanoramaViewerEvent : PanoramaViewerEvent { internal OpenPanoramaViewerEvent(string id) : base(id) { } }
    public class ClosePanoramaViewerEvent : PanoramaViewerEvent { internal ClosePanoramaViewerEvent(string id) : base(id) { } }
    public class UpdatePanoramaViewerSnapshotEvent : PanoramaViewerEvent { internal UpdatePanoramaViewerSnapshotEvent(string id) : base(id) { } }

    /// <summary>The user asked for one more viewer (the "Add viewer" button); no viewer is opened.</summary>
    public class AddPanoramaViewerEvent { }

    public class ChangePanoramaViewerPhotoEvent : PanoramaViewerEvent
    {
        private readonly PanoramaPhoto photo;
        internal ChangePanoramaViewerPhotoEvent(string id, PanoramaPhoto photo) : base(id) { this.photo = photo; }
        public PanoramaPhoto GetPanoramaPhoto() => photo;
    }

    public class ChangePanoramaViewerStateEvent : PanoramaViewerEvent
    {
        private readonly double pan, tilt, fov;
        internal ChangePanoramaViewerStateEvent(string id, double pan, double tilt, double fov) : base(id)
        { this.pan = pan; this.tilt = tilt; this.fov = fov; }
        public double GetPan() => pan;
        public double GetTilt() => tilt;
        public double GetFOV() => fov;
    }

    /// <summary>A measuring tool event: its mode ("point", "line", "area") and, for an update or
    /// completion, the measurement so far (null otherwise).</summary>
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

    /// <summary>The answer to a search: the request it answers and what was found.</summary>
    public class SearchEvent<T>
    {
        private readonly int requestId;
        private readonly bool success;
        private readonly List<T> list;
        private readonly string fault;
        internal SearchEvent(int requestId, bool success, List<T> list, string fault)
        { this.requestId = requestId; this.success = success; this.list = list; this.fault = fault; }
        public int GetRequestIdentifier() => requestId;
        public bool IsSuccess() => success;
        public List<T> GetList() => list;
        /// <summary>Why a search failed; null on success.</summary>
        public string GetFault() => fault;
    }

    public class SearchPhotoPositionsEvent : SearchEvent<PanoramaPhoto>
    { internal SearchPhotoPositionsEvent(int id, List<PanoramaPhoto> l, string fault) : base(id, fault == null, l, fault) { } }
    public class SearchCoveragesEvent : SearchEvent<PanoramaCoverage>
    { internal SearchCoveragesEvent(int id, List<PanoramaCoverage> l, string fault) : base(id, fault == null, l, fault) { } }
}
