// Stand-in for the panorama web-client SDK: Panorama (the viewers, project labels and searches of
// the loaded publication) and PanoramaViewer (one viewer, shown as a plain panel: its photo id,
// location, pan and FOV, with buttons to pan, zoom, snapshot and close, and a measuring tool where
// points are typed as "x y z" lines). Nothing is rendered; a snapshot is a plain drawn picture.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Orbit
{
    public class Panorama
    {
        private readonly OrbitWebClient owc;
        private readonly List<PanoramaViewer> viewers = new List<PanoramaViewer>();
        private int lastRequest;

        // The handlers of each event type; read when an event is delivered, not when it is queued.
        private readonly Dictionary<Type, Delegate> handlers = new Dictionary<Type, Delegate>();
        public event OrbitEventHandler<OpenPanoramaViewerEvent> OpenPanoramaViewerEvents { add => On(value); remove => Off(value); }
        public event OrbitEventHandler<ClosePanoramaViewerEvent> ClosePanoramaViewerEvents { add => On(value); remove => Off(value); }
        public event OrbitEventHandler<ChangePanoramaViewerPhotoEvent> ChangePanoramaViewerPhotoEvents { add => On(value); remove => Off(value); }
        public event OrbitEventHandler<ChangePanoramaViewerStateEvent> ChangePanoramaViewerStateEvents { add => On(value); remove => Off(value); }
        public event OrbitEventHandler<UpdatePanoramaViewerSnapshotEvent> UpdatePanoramaViewerSnapshotEvents { add => On(value); remove => Off(value); }
        public event OrbitEventHandler<AddPanoramaViewerEvent> AddPanoramaViewerEvents { add => On(value); remove => Off(value); }
        public event OrbitEventHandler<MeasureStartEvent> MeasureStartEvents { add => On(value); remove => Off(value); }
        public event OrbitEventHandler<MeasureStopEvent> MeasureStopEvents { add => On(value); remove => Off(value); }
        public event OrbitEventHandler<MeasureUpdateEvent> MeasureUpdateEvents { add => On(value); remove => Off(value); }
        public event OrbitEventHandler<MeasureCompleteEvent> MeasureCompleteEvents { add => On(value); remove => Off(value); }
        public event OrbitEventHandler<MeasureClearEvent> MeasureClearEvents { add => On(value); remove => Off(value); }
        public event OrbitEventHandler<SearchPhotoPositionsEvent> SearchPhotoPositionsEvents { add => On(value); remove => Off(value); }
        public event OrbitEventHandler<SearchCoveragesEvent> SearchCoveragesEvents { add => On(value); remove => Off(value); }

        private void On<T>(OrbitEventHandler<T> h) { handlers.TryGetValue(typeof(T), out Delegate d); handlers[typeof(T)] = Delegate.Combine(d, h); }
        private void Off<T>(OrbitEventHandler<T> h) { handlers.TryGetValue(typeof(T), out Delegate d); handlers[typeof(T)] = Delegate.Remove(d, h); }

        /// <summary>Queues an event for its handlers, from the UI thread's message loop.</summary>
        internal void Raise<T>(T e) =>
            owc.Post(() => { handlers.TryGetValue(typeof(T), out Delegate d); ((OrbitEventHandler<T>)d)?.Invoke(owc, e); });

        internal Panorama(OrbitWebClient owc) { this.owc = owc; }

        /// <summary>The open viewers' ids ("1" to "4"), in the order they were opened.</summary>
        public string[] GetViewerIds() => viewers.Select(v => v.Id).ToArray();

        /// <summary>An open viewer, or null.</summary>
        public PanoramaViewer GetViewer(string id) => viewers.FirstOrDefault(v => v.Id == id);

        /// <summary>
        /// Opens a viewer (the lowest free id) on the photo nearest the point: OpenPanoramaViewer,
        /// then ChangePanoramaViewerPhoto. With four viewers open, the photo loads in the last opened
        /// one instead. Nothing happens when no publication with photos is loaded.
        /// </summary>
        public void OpenViewerAtXY(double x, double y, string srs, Options options)
        {
            PubPhoto photo = Nearest(x, y, srs);
            if (photo == null) return;
            if (viewers.Count == 4) { viewers[3].Show(photo); return; }
            string id = Enumerable.Range(1, 4).Select(i => i.ToString()).First(i => GetViewer(i) == null);
            var viewer = new PanoramaViewer(owc, this, id);
            viewers.Add(viewer);
            owc.viewersPanel.Controls.Add(viewer.panel);
            Raise(new OpenPanoramaViewerEvent(id));
            viewer.Show(photo);
        }

        public string[] GetProjectLabels() => owc.publication?.Labels.Select(l => l.Key).ToArray() ?? new string[0];

        /// <summary>A label's colour "R.G.B", or null for an unknown label.</summary>
        public string GetProjectLabelColor(string label) =>
            owc.publication?.Labels.Where(l => l.Key == label).Select(l => l.Value).FirstOrDefault();

        /// <summary>Returns a new request id; SearchPhotoPositionsEvents later brings the photos in the
        /// extent (given in srs), located in the current CRS. No publication or an unknown srs: failure.</summary>
        private string ExtentFault(string srs) =>
            owc.publication == null ? "No publication is loaded" : "The extent's srs is not in the catalog: " + srs;

        public int SearchPhotoPositions(double xmin, double ymin, double xmax, double ymax, string srs)
        {
            int id = ++lastRequest;
            double[] box = Extent(xmin, ymin, xmax, ymax, srs);
            var list = box == null ? null : owc.publication.Photos
                .Where(p => p.X >= box[0] && p.X <= box[2] && p.Y >= box[1] && p.Y <= box[3])
                .Select(owc.PhotoOf).ToList();
            Raise(new SearchPhotoPositionsEvent(id, list ?? new List<PanoramaPhoto>(), box == null ? ExtentFault(srs) : null));
            return id;
        }

        /// <summary>Returns a new request id; SearchCoveragesEvents later brings the coverages (of the
        /// given labels, or all when null) with a path whose bounds meet the extent, in the current CRS.</summary>
        public int SearchCoverages(string[] labels, double xmin, double ymin, double xmax, double ymax, string srs)
        {
            int id = ++lastRequest;
            double[] box = Extent(xmin, ymin, xmax, ymax, srs);
            List<PanoramaCoverage> list = null;
            if (box != null)
            {
                Publication pub = owc.publication;
                list = pub.Coverages
                    .Where(c => labels == null || labels.Contains(c.Label))
                    .Where(c => c.Paths.Any(p => p.Min(q => q[0]) <= box[2] && p.Max(q => q[0]) >= box[0]
                                              && p.Min(q => q[1]) <= box[3] && p.Max(q => q[1]) >= box[1]))
                    .Select(c => new PanoramaCoverage
                    {
                        LabelName = c.Label,
                        Paths = c.Paths.Select(p => p.Select(q => owc.Convert(pub.Crs, owc.CurrentCrs, q[0], q[1], q[2])).ToList()).ToList()
                    }).ToList();
            }
            Raise(new SearchCoveragesEvent(id, list ?? new List<PanoramaCoverage>(), box == null ? ExtentFault(srs) : null));
            return id;
        }

        /// <summary>The extent in the publication's CRS (bounds of its four corners), or null.</summary>
        private double[] Extent(double xmin, double ymin, double xmax, double ymax, string srs)
        {
            if (owc.publication == null) return null;
            int code;
            try { code = owc.Code(srs); } catch (ArgumentException) { return null; }
            var corners = new[] { new[] { xmin, ymin }, new[] { xmin, ymax }, new[] { xmax, ymin }, new[] { xmax, ymax } }
                .Select(c => owc.Convert(code, owc.publication.Crs, c[0], c[1], 0)).ToList();
            return new[] { corners.Min(c => c.x), corners.Min(c => c.y), corners.Max(c => c.x), corners.Max(c => c.y) };
        }

        /// <summary>The photo nearest a point given in srs; null without a publication or photos.</summary>
        internal PubPhoto Nearest(double x, double y, string srs)
        {
            Publication pub = owc.publication;
            if (pub == null || pub.Photos.Count == 0) return null;
            Coordinate c = owc.Convert(owc.Code(srs), pub.Crs, x, y, 0);
            return pub.Photos.OrderBy(p => (p.X - c.x) * (p.X - c.x) + (p.Y - c.y) * (p.Y - c.y)).First();
        }

        internal void RaiseAddViewer() => Raise(new AddPanoramaViewerEvent());

        internal void Close(PanoramaViewer viewer)
        {
            if (!viewers.Remove(viewer)) return;
            owc.viewersPanel.Controls.Remove(viewer.panel);
            viewer.panel.Dispose();
            Raise(new ClosePanoramaViewerEvent(viewer.Id));
        }

        internal void CloseAll() { foreach (PanoramaViewer v in viewers.ToList()) Close(v); }

        internal void RefreshViewers() { foreach (PanoramaViewer v in viewers) v.Refresh(); }
    }

    public class PanoramaViewer
    {
        private readonly OrbitWebClient owc;
        private readonly Panorama pano;
        internal readonly string Id;
        private PubPhoto photo;
        private double pan, tilt, fov = 60;
        internal readonly Panel panel;
        private readonly Label info, measureMessage;
        private readonly ComboBox modeBox;
        private readonly TextBox pointsBox;

        internal PanoramaViewer(OrbitWebClient owc, Panorama pano, string id)
        {
            this.owc = owc; this.pano = pano; Id = id;
            panel = new Panel { Name = "viewer" + id, Size = new Size(384, 238), BorderStyle = BorderStyle.FixedSingle };
            info = new Label { Name = "infoLabel", Location = new Point(4, 4), Size = new Size(374, 60) };
            panel.Controls.Add(info);
            int x = 4;
            Button("panLeftButton", "Pan -15", ref x, 68, () => SetPan(pan - 15));
            Button("panRightButton", "Pan +15", ref x, 68, () => SetPan(pan + 15));
            Button("fovInButton", "FOV -10", ref x, 68, () => SetFOV(fov - 10));
            Button("fovOutButton", "FOV +10", ref x, 68, () => SetFOV(fov + 10));
            Button("snapshotButton", "Snapshot", ref x, 68, () => pano.Raise(new UpdatePanoramaViewerSnapshotEvent(Id)));
            Button("closeButton", "Close", ref x, 68, () => pano.Close(this));
            modeBox = new ComboBox { Name = "measureModeBox", DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(4, 98), Width = 80 };
            modeBox.Items.AddRange(new object[] { "point", "line", "area" });
            modeBox.SelectedIndex = 0;
            panel.Controls.Add(modeBox);
            x = 90;
            Button("measureButton", "Measure", ref x, 98, Measure);
            Button("clearButton", "Clear", ref x, 98, Clear);
            pointsBox = new TextBox { Name = "measurePointsBox", Multiline = true, ScrollBars = ScrollBars.Vertical, Location = new Point(4, 128), Size = new Size(374, 70) };
            panel.Controls.Add(pointsBox);
            measureMessage = new Label { Name = "measureMessage", Location = new Point(4, 202), Size = new Size(374, 32), ForeColor = Color.DarkRed };
            panel.Controls.Add(measureMessage);
            Refresh();
        }

        private void Button(string name, string text, ref int x, int y, Action click)
        {
            var b = new Button { Name = name, Text = text, Location = new Point(x, y), Size = new Size(60, 26) };
            b.Click += (s, e) => click();
            panel.Controls.Add(b);
            x += 62;
        }

        /// <summary>The photo shown, located in the client's current CRS; null until one is loaded.</summary>
        public PanoramaPhoto GetPhoto() => photo == null ? null : owc.PhotoOf(photo);

        /// <summary>Loads the photo nearest the point (given in srs): ChangePanoramaViewerPhoto.</summary>
        public void LoadPhotoAtXY(double x, double y, string srs)
        {
            PubPhoto p = pano.Nearest(x, y, srs);
            if (p != null) Show(p);
        }

        internal void Show(PubPhoto p)
        {
            photo = p;
            Refresh();
            pano.Raise(new ChangePanoramaViewerPhotoEvent(Id, GetPhoto()));
        }

        /// <summary>The heading, degrees clockwise from north, 0 to 360.</summary>
        public double GetPan() => pan;
        public double GetTilt() => tilt;
        public double GetFOV() => fov;

        /// <summary>Turns the view to a heading (degrees clockwise from north): ChangePanoramaViewerState.</summary>
        public void SetPan(double degrees)
        {
            pan = ((degrees % 360) + 360) % 360;
            StateChanged();
        }

        /// <summary>Sets the field of view, kept within 10 to 120 degrees: ChangePanoramaViewerState.</summary>
        internal void SetFOV(double degrees)
        {
            fov = Math.Max(10, Math.Min(120, degrees));
            StateChanged();
        }

        private void StateChanged()
        {
            Refresh();
            pano.Raise(new ChangePanoramaViewerStateEvent(Id, pan, tilt, fov));
        }

        internal void Refresh()
        {
            PanoramaPhoto p = GetPhoto();
            info.Text = "Viewer " + Id + "\r\nPhoto: " + (p == null ? "(none)" : p.PhotoId)
                + "\r\nLocation: " + (p == null ? "-" : p.Location + " EPSG:" + p.LocationCRS)
                + string.Format(CultureInfo.InvariantCulture, "\r\nPan {0:0.#}°  Tilt {1:0.#}°  FOV {2:0.#}°", pan, tilt, fov);
        }

        /// <summary>A JPEG, in Base64, of a plain picture of the photo id and the pan.</summary>
        public string GetSnapshot()
        {
            using (var bmp = new Bitmap(320, 240))
            using (Graphics g = Graphics.FromImage(bmp))
            using (var font = new Font(FontFamily.GenericSansSerif, 12f))
            using (var ms = new MemoryStream())
            {
                g.Clear(Color.LightSteelBlue);
                g.FillRectangle(Brushes.DarkOliveGreen, 0, 150, 320, 90);
                string text = (photo == null ? "no photo" : photo.Id) + "\npan " + pan.ToString("0.#", CultureInfo.InvariantCulture) + "°";
                g.DrawString(text, font, Brushes.Black, 10, 10);
                double a = (pan - 90) * Math.PI / 180;
                g.DrawLine(new Pen(Color.Red, 3), 160, 120, 160 + (float)(60 * Math.Cos(a)), 120 + (float)(60 * Math.Sin(a)));
                bmp.Save(ms, ImageFormat.Jpeg);
                return System.Convert.ToBase64String(ms.ToArray());
            }
        }

        private string Mode => (string)modeBox.SelectedItem ?? "point";

        /// <summary>
        /// The Measure button: reads the typed points (in the current CRS) and raises MeasureStart,
        /// MeasureUpdate for each point added so far, then MeasureComplete. No point: MeasureStart
        /// then MeasureStop. A line that is not "x y z", or more than one point in point mode: a
        /// message and no event.
        /// </summary>
        private void Measure()
        {
            var given = new List<Coordinate>();
            foreach (string line in pointsBox.Lines.Where(l => l.Trim().Length > 0))
            {
                double[] v = line.Split(new[] { ' ', '\t', ';' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(s => double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? d : double.NaN).ToArray();
                if (v.Length != 3 || v.Any(double.IsNaN)) { measureMessage.Text = "Not a point \"x y z\": " + line.Trim(); return; }
                given.Add(new Coordinate(v[0], v[1], v[2]));
            }
            string mode = Mode;
            if (mode == "point" && given.Count > 1) { measureMessage.Text = "Point mode takes one point."; return; }
            measureMessage.Text = "";
            int from = owc.CurrentCrs, to = owc.publication?.Crs ?? from;
            List<Coordinate> metric = given.Select(c => from < 0 ? c : owc.Convert(from, to, c.x, c.y, c.z)).ToList();
            pano.Raise(new MeasureStartEvent(Id, mode));
            if (given.Count == 0) { pano.Raise(new MeasureStopEvent(Id, mode)); return; }
            for (int k = 1; k <= given.Count; k++)
                pano.Raise(new MeasureUpdateEvent(Id, mode,
                    new MeasureProperties(mode, given.Take(k).ToList(), metric.Take(k).ToList())));
            pano.Raise(new MeasureCompleteEvent(Id, mode, new MeasureProperties(mode, given, metric)));
        }

        /// <summary>The Clear button: empties the points and raises MeasureClear.</summary>
        private void Clear()
        {
            pointsBox.Text = "";
            measureMessage.Text = "";
            pano.Raise(new MeasureClearEvent(Id, Mode));
        }
    }
}
