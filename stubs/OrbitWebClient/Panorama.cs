// Stand-in for the panorama web-client SDK: Panorama (the viewers, project labels and searches of
// the publication) and PanoramaViewer (a plain panel: photo id, location, pan and FOV, buttons to
// pan, zoom, snapshot and close, and a measuring tool taking points typed as "x y z" lines).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace Orbit
{
	/// <summary>
	/// Panorama keeps up to four PanoramaViewer panels in the client's viewers panel, and it
	/// answers searches from the publication already in memory. Raise does not call handlers at
	/// once. It posts the call through the client, so a handler added after the raise but before
	/// delivery still receives the event. Each search returns a new request id; its event carries
	/// the matches, or a fault when no publication is loaded or the extent's srs conversion throws
	/// FormatException. A viewer wraps pan into [0, 360), clamps FOV to 10..120, refreshes its
	/// label and raises a state event. Measure converts the typed points to the publication CRS. It
	/// then raises Start, one Update for each growing prefix of the points, and Complete. A badly
	/// typed line raises nothing.
	/// </summary>
	public class Panorama
	{
		private readonly OrbitWebClient owc;
		private readonly List<PanoramaViewer> viewers = new List<PanoramaViewer>();
		private int lastRequest;

		// Each event is named after its type plus "s": Raise finds it so.
#pragma warning disable CS0067
		public event OrbitEventHandler<OpenPanoramaViewerEvent> OpenPanoramaViewerEvents;
		public event OrbitEventHandler<ClosePanoramaViewerEvent> ClosePanoramaViewerEvents;
		public event OrbitEventHandler<ChangePanoramaViewerPhotoEvent> ChangePanoramaViewerPhotoEvents;
		public event OrbitEventHandler<ChangePanoramaViewerStateEvent> ChangePanoramaViewerStateEvents;
		public event OrbitEventHandler<UpdatePanoramaViewerSnapshotEvent> UpdatePanoramaViewerSnapshotEvents;
		public event OrbitEventHandler<AddPanoramaViewerEvent> AddPanoramaViewerEvents;
		public event OrbitEventHandler<MeasureStartEvent> MeasureStartEvents;
		public event OrbitEventHandler<MeasureStopEvent> MeasureStopEvents;
		public event OrbitEventHandler<MeasureUpdateEvent> MeasureUpdateEvents;
		public event OrbitEventHandler<MeasureCompleteEvent> MeasureCompleteEvents;
		public event OrbitEventHandler<MeasureClearEvent> MeasureClearEvents;
		public event OrbitEventHandler<SearchPhotoPositionsEvent> SearchPhotoPositionsEvents;
		public event OrbitEventHandler<SearchCoveragesEvent> SearchCoveragesEvents;
#pragma warning restore CS0067

		/// <summary>Queues an event; its handlers are read when it is delivered.</summary>
		internal void Raise<T>(T e) => owc.Post(() =>
		{
			FieldInfo field = typeof(Panorama).GetField(typeof(T).Name + "s", BindingFlags.Instance | BindingFlags.NonPublic);
			((OrbitEventHandler<T>)field.GetValue(this))?.Invoke(owc, e);
		});

		internal Panorama(OrbitWebClient owc) { this.owc = owc; }

		public string[] GetViewerIds() => viewers.Select(v => v.Id).ToArray();

		public PanoramaViewer GetViewer(string id) => viewers.FirstOrDefault(v => v.Id == id);

		/// <summary>Opens a viewer on the photo nearest the point; with four open, the photo loads
		/// in the last one.</summary>
		public void OpenViewerAtXY(double x, double y, string srs, Options options)
		{
			PanoramaPhoto photo = Nearest(x, y, srs);
			if (photo == null) return;
			if (viewers.Count == 4) { viewers[3].Show(photo); return; }
			string id = Enumerable.Range(1, 4).Select(i => i.ToString()).First(i => GetViewer(i) == null);
			var viewer = new PanoramaViewer(owc, this, id);
			viewers.Add(viewer);
			owc.viewersPanel.Controls.Add(viewer.panel);
			Raise(new OpenPanoramaViewerEvent(id));
			viewer.Show(photo);
		}

		public string[] GetProjectLabels() => owc.publication?.Labels.Keys.ToArray() ?? new string[0];

		public string GetProjectLabelColor(string label) =>
			owc.publication != null && owc.publication.Labels.TryGetValue(label ?? "", out string color) ? color : null;

		// A search returns a new request id; its event later brings what is in the extent.
		public int SearchPhotoPositions(double xmin, double ymin, double xmax, double ymax, string srs)
		{
			double[] box = Extent(xmin, ymin, xmax, ymax, srs, out string fault);
			var list = box == null ? new List<PanoramaPhoto>() : owc.publication.Photos
				.Where(p => p.Location.x >= box[0] && p.Location.x <= box[2] && p.Location.y >= box[1] && p.Location.y <= box[3])
				.Select(owc.PhotoOf).ToList();
			Raise(new SearchPhotoPositionsEvent(++lastRequest, list, fault));
			return lastRequest;
		}

		public int SearchCoverages(string[] labels, double xmin, double ymin, double xmax, double ymax, string srs)
		{
			double[] box = Extent(xmin, ymin, xmax, ymax, srs, out string fault);
			Publication pub = owc.publication;
			var list = box == null ? new List<PanoramaCoverage>() : pub.Coverages
				.Where(c => labels == null || labels.Contains(c.LabelName))
				.Where(c => c.Paths.Any(p => p.Min(q => q.x) <= box[2] && p.Max(q => q.x) >= box[0]
										  && p.Min(q => q.y) <= box[3] && p.Max(q => q.y) >= box[1]))
				.Select(c => new PanoramaCoverage
				{
					LabelName = c.LabelName,
					Paths = c.Paths.Select(p => p.Select(q => owc.Convert(pub.Crs, owc.CurrentCrs, q)).ToList()).ToList()
				}).ToList();
			Raise(new SearchCoveragesEvent(++lastRequest, list, fault));
			return lastRequest;
		}

		// The extent in the publication's CRS; null and why when it cannot be had.
		private double[] Extent(double xmin, double ymin, double xmax, double ymax, string srs, out string fault)
		{
			fault = "No publication is loaded";
			if (owc.publication == null) return null;
			try
			{
				int code = owc.Code(srs);
				var corners = new[] { new Coordinate(xmin, ymin, 0), new Coordinate(xmin, ymax, 0), new Coordinate(xmax, ymin, 0), new Coordinate(xmax, ymax, 0) }
					.Select(c => owc.Convert(code, owc.publication.Crs, c)).ToList();
				fault = null;
				return new[] { corners.Min(c => c.x), corners.Min(c => c.y), corners.Max(c => c.x), corners.Max(c => c.y) };
			}
			catch (FormatException)
			{
				fault = "The extent's srs is not in the catalog: " + srs;
				return null;
			}
		}

		internal PanoramaPhoto Nearest(double x, double y, string srs)
		{
			Publication pub = owc.publication;
			if (pub == null || pub.Photos.Count == 0) return null;
			Coordinate c = owc.Convert(owc.Code(srs), pub.Crs, new Coordinate(x, y, 0));
			return pub.Photos.OrderBy(p => Math.Pow(p.Location.x - c.x, 2) + Math.Pow(p.Location.y - c.y, 2)).First();
		}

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
		private PanoramaPhoto photo;
		private double pan, fov = 60;
		internal readonly Panel panel;
		private readonly Label info, measureMessage;
		private readonly ComboBox modeBox;
		private readonly TextBox pointsBox;

		internal PanoramaViewer(OrbitWebClient owc, Panorama pano, string id)
		{
			this.owc = owc;
			this.pano = pano;
			Id = id;
			panel = new Panel { Name = "viewer" + id, Size = new Size(384, 238), BorderStyle = BorderStyle.FixedSingle };
			info = new Label { Name = "infoLabel", Location = new Point(4, 4), Size = new Size(374, 60) };
			modeBox = new ComboBox { Name = "measureModeBox", DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(4, 98), Width = 80 };
			modeBox.Items.AddRange(new object[] { "point", "line", "area" });
			modeBox.SelectedIndex = 0;
			pointsBox = new TextBox { Name = "measurePointsBox", Multiline = true, ScrollBars = ScrollBars.Vertical, Location = new Point(4, 128), Size = new Size(374, 70) };
			measureMessage = new Label { Name = "measureMessage", Location = new Point(4, 202), Size = new Size(374, 32), ForeColor = Color.DarkRed };
			panel.Controls.AddRange(new Control[] { info, modeBox, pointsBox, measureMessage });
			Button("panLeftButton", "Pan -15", 4, 68, () => SetPan(pan - 15));
			Button("panRightButton", "Pan +15", 66, 68, () => SetPan(pan + 15));
			Button("fovInButton", "FOV -10", 128, 68, () => SetFOV(fov - 10));
			Button("fovOutButton", "FOV +10", 190, 68, () => SetFOV(fov + 10));
			Button("snapshotButton", "Snapshot", 252, 68, () => pano.Raise(new UpdatePanoramaViewerSnapshotEvent(Id)));
			Button("closeButton", "Close", 314, 68, () => pano.Close(this));
			Button("measureButton", "Measure", 90, 98, Measure);
			Button("clearButton", "Clear", 152, 98, Clear);
			Refresh();
		}

		private void Button(string name, string text, int x, int y, Action click) =>
			OrbitWebClient.AddButton(panel, name, text, new Point(x, y), 60, click);

		public PanoramaPhoto GetPhoto() => photo == null ? null : owc.PhotoOf(photo);

		public void LoadPhotoAtXY(double x, double y, string srs)
		{
			PanoramaPhoto p = pano.Nearest(x, y, srs);
			if (p != null) Show(p);
		}

		internal void Show(PanoramaPhoto p)
		{
			photo = p;
			Refresh();
			pano.Raise(new ChangePanoramaViewerPhotoEvent(Id, GetPhoto()));
		}

		// Degrees clockwise from north.
		public double GetPan() => pan;
		public double GetFOV() => fov;

		public void SetPan(double degrees)
		{
			pan = ((degrees % 360) + 360) % 360;
			StateChanged();
		}

		private void SetFOV(double degrees)
		{
			fov = Math.Max(10, Math.Min(120, degrees));
			StateChanged();
		}

		private void StateChanged()
		{
			Refresh();
			pano.Raise(new ChangePanoramaViewerStateEvent(Id, pan, fov));
		}

		internal void Refresh()
		{
			PanoramaPhoto p = GetPhoto();
			info.Text = "Viewer " + Id + "\r\nPhoto: " + (p == null ? "(none)" : p.PhotoId)
				+ "\r\nLocation: " + (p == null ? "-" : p.Location + " EPSG:" + p.LocationCRS)
				+ string.Format(CultureInfo.InvariantCulture, "\r\nPan {0:0.#}°  FOV {1:0.#}°", pan, fov);
		}

		public string GetSnapshot()
		{
			using (var bmp = new Bitmap(320, 240))
			using (Graphics g = Graphics.FromImage(bmp))
			using (var ms = new MemoryStream())
			{
				g.Clear(Color.LightSteelBlue);
				string text = (photo == null ? "no photo" : photo.PhotoId) + "\npan " + pan.ToString("0.#", CultureInfo.InvariantCulture) + "°";
				g.DrawString(text, SystemFonts.DefaultFont, Brushes.Black, 10, 10);
				bmp.Save(ms, ImageFormat.Jpeg);
				return System.Convert.ToBase64String(ms.ToArray());
			}
		}

		/// <summary>The Measure button: MeasureStart, MeasureUpdate for each typed point, then
		/// MeasureComplete (MeasureStop when there is none).</summary>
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
			string mode = modeBox.Text;
			measureMessage.Text = "";
			List<Coordinate> metric = given.Select(c => owc.Convert(owc.CurrentCrs, owc.publication.Crs, c)).ToList();
			pano.Raise(new MeasureStartEvent(Id, mode));
			if (given.Count == 0) { pano.Raise(new MeasureStopEvent(Id, mode)); return; }
			for (int k = 1; k <= given.Count; k++)
				pano.Raise(new MeasureUpdateEvent(Id, mode,
					new MeasureProperties(mode, given.Take(k).ToList(), metric.Take(k).ToList())));
			pano.Raise(new MeasureCompleteEvent(Id, mode, new MeasureProperties(mode, given, metric)));
		}

		private void Clear()
		{
			pointsBox.Text = "";
			measureMessage.Text = "";
			pano.Raise(new MeasureClearEvent(Id, modeBox.Text));
		}
	}
}
