// Stand-in for the panorama web-client SDK: the OrbitWebClient control. It renders no panorama; its
// "server" is a folder of publication files (see Publication.cs), by default "sample" beside this
// assembly. It covers start-up, the licence check (never granted), the login panel, publication
// loading, the CRS, the WKT layers and their panel, and the delivery of events from the UI
// thread's message loop after the call that caused them has returned.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Standin;

namespace Orbit
{
	public class OrbitWebClient : UserControl
	{
		private readonly Control poster = new Control();
		private readonly Panorama panorama;
		private readonly Dictionary<string, StandinLayer> layers = new Dictionary<string, StandinLayer>();
		internal Publication publication;
		internal int CurrentCrs { get; private set; } = -1;
		private bool copyMeasurementVisible;

		private readonly Panel loginPanel, panoramaPanel;
		private readonly TextBox serverBox, userBox, passwordBox, publicationBox;
		private readonly Label loginMessage, layerMessage;
		private readonly ListBox layersList;
		internal readonly FlowLayoutPanel viewersPanel;

		public event OrbitEventHandler<CheckLicenseEvent> CheckLicenseEvents;
		public event OrbitEventHandler<LoadPublicationEvent> LoadPublicationEvents;

		public OrbitWebClient()
		{
			IntPtr unused = poster.Handle; // a handle now, so events can be queued before this control has one
			panorama = new Panorama(this);

			loginPanel = new Panel { Name = "loginPanel", Dock = DockStyle.Fill, AutoScroll = true };
			serverBox = Field("serverBox", "Server folder", 40);
			userBox = Field("userBox", "User", 70);
			passwordBox = Field("passwordBox", "Password", 100);
			passwordBox.UseSystemPasswordChar = true;
			publicationBox = Field("publicationBox", "Publication", 130);
			serverBox.Text = Path.Combine(Path.GetDirectoryName(typeof(OrbitWebClient).Assembly.Location) ?? "", "sample");
			AddButton(loginPanel, "signInButton", "Sign in", new Point(110, 162), 90,
				() => SignIn(serverBox.Text, userBox.Text, passwordBox.Text, publicationBox.Text));
			loginMessage = new Label { Name = "loginMessage", Location = new Point(10, 196), Size = new Size(420, 48), ForeColor = Color.DarkRed };
			loginPanel.Controls.Add(loginMessage);

			panoramaPanel = new Panel { Name = "panoramaPanel", Dock = DockStyle.Fill, Visible = false };
			viewersPanel = new FlowLayoutPanel { Name = "viewersPanel", Dock = DockStyle.Fill, AutoScroll = true };
			var top = new Panel { Dock = DockStyle.Top, Height = 32 };
			AddButton(top, "addViewerButton", "Add viewer", new Point(4, 3), 90, () => panorama.Raise(new AddPanoramaViewerEvent()));
			var side = new Panel { Dock = DockStyle.Right, Width = 230 };
			layersList = new ListBox { Name = "layersList", Dock = DockStyle.Fill, IntegralHeight = false };
			layerMessage = new Label { Name = "layerMessage", Dock = DockStyle.Bottom, Height = 60, ForeColor = Color.DarkRed };
			side.Controls.AddRange(new Control[] { layersList, layerMessage });
			panoramaPanel.Controls.AddRange(new Control[] { viewersPanel, side, top });
			Controls.AddRange(new Control[] { loginPanel, panoramaPanel });
		}

		private TextBox Field(string name, string caption, int y)
		{
			loginPanel.Controls.Add(new Label { Text = caption, Location = new Point(10, y + 3), Size = new Size(96, 20) });
			var box = new TextBox { Name = name, Location = new Point(110, y), Width = 320 };
			loginPanel.Controls.Add(box);
			return box;
		}

		internal static void AddButton(Control parent, string name, string text, Point location, int width, Action click)
		{
			var button = new Button { Name = name, Text = text, Location = location, Size = new Size(width, 26) };
			button.Click += (s, e) => click();
			parent.Controls.Add(button);
		}

		/// <summary>Queues an action for the UI thread's message loop. Mono would drop what a handler
		/// throws, so it is written to standard error.</summary>
		internal void Post(Action action)
		{
			if (poster.IsDisposed || !poster.IsHandleCreated) return;
			poster.BeginInvoke((Action)(() =>
			{
				try { action(); }
				catch (Exception e)
				{
					Console.Error.WriteLine("OrbitWebClient stand-in: an event handler threw " + e);
				}
			}));
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing) poster.Dispose();
			base.Dispose(disposing);
		}

		public void InitializeOrbit(OrbitWebClientContainer container) => container?.ProcessOrbitReady(this);

		public void CheckLicense() => Post(() => CheckLicenseEvents?.Invoke(this, new CheckLicenseEvent()));

		// Ignored by the stand-in.
		public void SetDebug(bool on) { }
		public void SetDeveloperId(string id) { }
		public void SetProductId(string id) { }
		public void SetSetting(string name, string value) { }

		public string GetDotNetReleaseVersion() => "0.0.0-standin";
		public string GetDotNetReleaseDate() => "2026-01-01";
		public bool GetCopyMeasurementToClipboardVisible() => copyMeasurementVisible;
		public void SetCopyMeasurementToClipboardVisible(bool visible) { copyMeasurementVisible = visible; }
		public Panorama GetPanorama() => panorama;

		public void ShowLoginPanel() => ShowPanel(loginPanel, panoramaPanel);

		private static void ShowPanel(Panel shown, Panel hidden)
		{
			hidden.Visible = false;
			shown.Visible = true;
			shown.BringToFront();
		}

		/// <summary>Stand-in only: what the Sign in button does. The publication is the file
		/// "publication.pub" in the folder; it replaces the current one, closing its viewers.</summary>
		public void SignIn(string serverFolder, string user, string password, string publication)
		{
			serverBox.Text = serverFolder;
			userBox.Text = user;
			passwordBox.Text = password;
			publicationBox.Text = publication;
			if (string.IsNullOrEmpty(user) || string.IsNullOrEmpty(password))
			{
				loginMessage.Text = "Enter a user and a password.";
				return;
			}
			Publication pub = null;
			try
			{
				string file = Path.Combine(serverFolder ?? "", (publication ?? "") + ".pub");
				if (string.IsNullOrWhiteSpace(publication) || !File.Exists(file))
					loginMessage.Text = "No publication '" + publication + "' in " + serverFolder + ".";
				else
					pub = Publication.Read(file);
			}
			catch (Exception e)
			{
				loginMessage.Text = "The publication could not be read: " + e.Message;
			}
			if (pub != null)
			{
				panorama.CloseAll();
				this.publication = pub;
				CurrentCrs = pub.Crs;
				loginMessage.Text = "";
				ShowPanel(panoramaPanel, loginPanel);
			}
			Post(() => LoadPublicationEvents?.Invoke(this, new LoadPublicationEvent(pub != null, pub?.Name ?? publication)));
		}

		public string GetPublicationCRS() => publication?.Crs.ToString();

		public string GetCRS() => CurrentCrs < 0 ? null : CurrentCrs.ToString();

		public void SetCRS(string srs)
		{
			CurrentCrs = Code(srs);
			panorama.RefreshViewers();
		}

		/// <summary>The code a call names, or the current one when it names none.</summary>
		internal int Code(string srs) => string.IsNullOrEmpty(srs) && CurrentCrs >= 0 ? CurrentCrs : KnownCode(srs);

		/// <summary>The code of "n" or "EPSG:n"; FormatException when it is not in the catalog.</summary>
		internal static int KnownCode(string srs)
		{
			int code = EpsgCatalog.ParseCode(srs);
			if (code < 0 || EpsgCatalog.Get(code) == null) throw new FormatException("unknown CRS '" + srs + "'");
			return code;
		}

		internal Coordinate Convert(int from, int to, Coordinate c)
		{
			double[] r = EpsgCatalog.Transform(from, to, c.x, c.y, c.z);
			return new Coordinate(r[0], r[1], r[2]);
		}

		internal PanoramaPhoto PhotoOf(PanoramaPhoto p) => new PanoramaPhoto
		{
			PhotoId = p.PhotoId,
			Location = Convert(publication.Crs, CurrentCrs, p.Location),
			LocationCRS = CurrentCrs.ToString()
		};

		public bool AddWKTLayer(string layerName, string wkt, string srs, LegendParameters legend, string groupName, Options options)
		{
			if (Count(layerName, wkt, srs) < 0) return false;
			layerMessage.Text = "";
			layers[layerName] = new StandinLayer { Name = layerName, Legend = legend };
			return AddWKTToWKTLayer(layerName, wkt, srs, options);
		}

		public bool AddWKTToWKTLayer(string layerName, string wkt, string srs, Options options)
		{
			if (!layers.TryGetValue(layerName ?? "", out StandinLayer layer)) return false;
			int count = Count(layerName, wkt, srs);
			if (count < 0) return false;
			layer.Wkt.Add(wkt);
			layer.Srs.Add(srs);
			layer.FeatureCount += count;
			RefreshLayers();
			return true;
		}

		public bool RemoveLayer(string layerName)
		{
			if (!layers.Remove(layerName ?? "")) return false;
			RefreshLayers();
			return true;
		}

		/// <summary>Stand-in only: the stored layers by name.</summary>
		public IReadOnlyDictionary<string, StandinLayer> GetStandinLayers() => layers;

		/// <summary>The features of the WKT; -1, with a message in the panel, when it is refused.</summary>
		private int Count(string layerName, string wkt, string srs)
		{
			try
			{
				if (string.IsNullOrEmpty(layerName)) throw new FormatException("no layer name");
				KnownCode(srs);
				return WktReader.CountFeatures(wkt);
			}
			catch (FormatException e)
			{
				layerMessage.Text = "Layer " + layerName + " refused: " + e.Message;
				return -1;
			}
		}

		private void RefreshLayers()
		{
			layersList.Items.Clear();
			foreach (StandinLayer l in layers.Values) layersList.Items.Add(l.ToString());
		}
	}
}
