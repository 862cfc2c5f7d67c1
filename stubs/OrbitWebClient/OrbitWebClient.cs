// Stand-in for the panorama web-client SDK: the OrbitWebClient control. It renders no panorama and
// reaches no server; its "server" is a folder of publication files on this machine (see
// Publication.cs), by default the "sample" folder beside this assembly. It covers: start-up and the
// licence check (never granted), the login panel and publication loading, the client's CRS, the
// WKT overlay layers and their panel, and the queue that delivers events from the UI thread's
// message loop after the call that caused them has returned.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Standin;

namespace Orbit
{
    public class OrbitWebClient : UserControl
    {
        private readonly Control poster = new Control();
        private readonly Panorama panorama;
        private readonly Dictionary<string, string> settings = new Dictionary<string, string>();
        private readonly List<StandinLayer> layers = new List<StandinLayer>();
        internal Publication publication;
        private int currentCrs = -1;
        private bool debug, copyMeasurementVisible;
        private string developerId, productId;

        private readonly Panel loginPanel, panoramaPanel;
        private readonly TextBox serverBox, userBox, passwordBox, publicationBox;
        private readonly Label loginMessage, layerMessage, publicationLabel;
        private readonly ListBox layersList;
        internal readonly FlowLayoutPanel viewersPanel;

        public event OrbitEventHandler<CheckLicenseEvent> CheckLicenseEvents;
        public event OrbitEventHandler<LoadPublicationEvent> LoadPublicationEvents;

        public OrbitWebClient()
        {
            IntPtr unused = poster.Handle; // a handle now, so events can be queued before this control has one
            panorama = new Panorama(this);
            SuspendLayout();

            loginPanel = new Panel { Name = "loginPanel", Dock = DockStyle.Fill, AutoScroll = true };
            loginPanel.Controls.Add(new Label { Text = "Panorama client (stand-in): sign in", Location = new Point(10, 10), AutoSize = true });
            serverBox = Field(loginPanel, "serverBox", "Server folder", 40);
            userBox = Field(loginPanel, "userBox", "User", 70);
            passwordBox = Field(loginPanel, "passwordBox", "Password", 100);
            passwordBox.UseSystemPasswordChar = true;
            publicationBox = Field(loginPanel, "publicationBox", "Publication", 130);
            serverBox.Text = Path.Combine(Path.GetDirectoryName(typeof(OrbitWebClient).Assembly.Location) ?? "", "sample");
            var signIn = new Button { Name = "signInButton", Text = "Sign in", Location = new Point(110, 162), Size = new Size(90, 26) };
            signIn.Click += (s, e) => SignIn(serverBox.Text, userBox.Text, passwordBox.Text, publicationBox.Text);
            loginPanel.Controls.Add(signIn);
            loginMessage = new Label { Name = "loginMessage", Location = new Point(10, 196), Size = new Size(420, 48), ForeColor = Color.DarkRed };
            loginPanel.Controls.Add(loginMessage);

            panoramaPanel = new Panel { Name = "panoramaPanel", Dock = DockStyle.Fill, Visible = false };
            viewersPanel = new FlowLayoutPanel { Name = "viewersPanel", Dock = DockStyle.Fill, AutoScroll = true };
            var top = new Panel { Dock = DockStyle.Top, Height = 32 };
            var addViewer = new Button { Name = "addViewerButton", Text = "Add viewer", Location = new Point(4, 3), Size = new Size(90, 26) };
            addViewer.Click += (s, e) => panorama.RaiseAddViewer();
            var login = new Button { Name = "loginButton", Text = "Sign in...", Location = new Point(98, 3), Size = new Size(80, 26) };
            login.Click += (s, e) => ShowLoginPanel();
            publicationLabel = new Label { Name = "publicationLabel", Location = new Point(186, 8), AutoSize = true };
            top.Controls.AddRange(new Control[] { addViewer, login, publicationLabel });
            var side = new Panel { Dock = DockStyle.Right, Width = 230 };
            layersList = new ListBox { Name = "layersList", Dock = DockStyle.Fill, IntegralHeight = false };
            layerMessage = new Label { Name = "layerMessage", Dock = DockStyle.Bottom, Height = 60, ForeColor = Color.DarkRed };
            side.Controls.Add(layersList);
            side.Controls.Add(new Label { Text = "Layers", Dock = DockStyle.Top, Height = 18 });
            side.Controls.Add(layerMessage);
            panoramaPanel.Controls.Add(viewersPanel);
            panoramaPanel.Controls.Add(side);
            panoramaPanel.Controls.Add(top);

            Controls.Add(loginPanel);
            Controls.Add(panoramaPanel);
            Size = new Size(640, 480);
            ResumeLayout(false);
        }

        private static TextBox Field(Control parent, string name, string caption, int y)
        {
            parent.Controls.Add(new Label { Text = caption, Location = new Point(10, y + 3), Size = new Size(96, 20) });
            var box = new TextBox { Name = name, Location = new Point(110, y), Width = 320 };
            parent.Controls.Add(box);
            return box;
        }

        /// <summary>Queues an action to run from the UI thread's message loop (Application.DoEvents runs it).
        /// What a handler throws would be lost in the loop (Mono drops it), so it is kept and written
        /// to standard error instead.</summary>
        internal void Post(Action action)
        {
            if (poster.IsDisposed || !poster.IsHandleCreated) return;
            poster.BeginInvoke((Action)(() =>
            {
                try { action(); }
                catch (Exception e)
                {
                    handlerErrors.Add(e);
                    Console.Error.WriteLine("OrbitWebClient stand-in: an event handler threw " + e);
                }
            }));
        }

        private readonly List<Exception> handlerErrors = new List<Exception>();

        /// <summary>Stand-in only: what event handlers have thrown, oldest first.</summary>
        public IReadOnlyList<Exception> GetStandinHandlerErrors() => handlerErrors.ToList();

        protected override void Dispose(bool disposing)
        {
            if (disposing) poster.Dispose();
            base.Dispose(disposing);
        }

        // ---- Start-up, licence, settings ----

        /// <summary>Tells the container at once that the client is ready for calls.</summary>
        public void InitializeOrbit(OrbitWebClientContainer container) => container?.ProcessOrbitReady(this);

        /// <summary>Raises CheckLicenseEvents with a refusal: the stand-in grants no licence.</summary>
        public void CheckLicense() => Post(() => CheckLicenseEvents?.Invoke(this, new CheckLicenseEvent()));

        public void SetDebug(bool on) { debug = on; }
        public string GetDotNetReleaseVersion() => "0.0.0-standin";
        public string GetDotNetReleaseDate() => "2026-01-01";
        public void SetDeveloperId(string id) { developerId = id; }
        public void SetProductId(string id) { productId = id; }
        public void SetSetting(string name, string value) { settings[name] = value; }
        /// <summary>A value given to SetSetting, or null.</summary>
        public string GetSetting(string name) => settings.TryGetValue(name, out string v) ? v : null;
        public bool GetCopyMeasurementToClipboardVisible() => copyMeasurementVisible;
        public void SetCopyMeasurementToClipboardVisible(bool visible) { copyMeasurementVisible = visible; }
        public Panorama GetPanorama() => panorama;

        // ---- Login and publication ----

        /// <summary>Shows the login panel in place of the viewers (they stay open).</summary>
        public void ShowLoginPanel()
        {
            panoramaPanel.Visible = false;
            loginPanel.Visible = true;
            loginPanel.BringToFront();
        }

        /// <summary>
        /// Stand-in only: what the Sign in button does. Empty user or password: a message in the
        /// panel, no event. No file "publication.pub" in the folder, or one that does not read: a
        /// message and a LoadPublicationEvent failure. Else the publication replaces the current one
        /// (its viewers close, each with ClosePanoramaViewer), the client's CRS becomes the
        /// publication's, the viewers' panel is shown and a LoadPublicationEvent success follows.
        /// </summary>
        public void SignIn(string serverFolder, string user, string password, string publication)
        {
            serverBox.Text = serverFolder; userBox.Text = user; passwordBox.Text = password; publicationBox.Text = publication;
            if (string.IsNullOrEmpty(user) || string.IsNullOrEmpty(password))
            {
                loginMessage.Text = "Enter a user and a password.";
                return;
            }
            Publication pub = null;
            string error;
            try
            {
                string file = Path.Combine(serverFolder ?? "", (publication ?? "") + ".pub");
                if (string.IsNullOrWhiteSpace(publication) || !File.Exists(file))
                    error = "No publication '" + publication + "' in " + serverFolder + ".";
                else { pub = Publication.Read(file); error = null; }
            }
            catch (Exception e) when (e is IOException || e is FormatException || e is ArgumentException || e is UnauthorizedAccessException)
            {
                error = "The publication could not be read: " + e.Message;
            }
            if (pub == null)
            {
                loginMessage.Text = error;
                Post(() => LoadPublicationEvents?.Invoke(this, new LoadPublicationEvent(false, publication, error)));
                return;
            }
            panorama.CloseAll();
            this.publication = pub;
            currentCrs = pub.Crs;
            loginMessage.Text = "";
            publicationLabel.Text = "Publication " + pub.Name + " (EPSG:" + pub.Crs + ")";
            loginPanel.Visible = false;
            panoramaPanel.Visible = true;
            panoramaPanel.BringToFront();
            Post(() => LoadPublicationEvents?.Invoke(this, new LoadPublicationEvent(true, pub.Name, null)));
        }

        // ---- CRS ----

        /// <summary>The publication's EPSG code as text; null before a publication is loaded.</summary>
        public string GetPublicationCRS() => publication?.Crs.ToString();

        /// <summary>The client's current EPSG code as text; null before a publication or SetCRS.</summary>
        public string GetCRS() => currentCrs < 0 ? null : currentCrs.ToString();

        /// <summary>Sets the client's current CRS ("n" or "EPSG:n"); ArgumentException when the code is
        /// not in the stand-in's catalog. Loading a publication sets it back to the publication's.</summary>
        public void SetCRS(string srs)
        {
            currentCrs = Code(srs);
            panorama.RefreshViewers();
        }

        internal int CurrentCrs => currentCrs;

        /// <summary>The code a call names, or the current one when it names none.</summary>
        internal int Code(string srs)
        {
            if (string.IsNullOrEmpty(srs) && currentCrs >= 0) return currentCrs;
            int code = EpsgCatalog.ParseCode(srs);
            if (code < 0 || EpsgCatalog.Get(code) == null) throw new ArgumentException("Unknown CRS: '" + srs + "'");
            return code;
        }

        internal Coordinate Convert(int from, int to, double x, double y, double z)
        {
            double[] r = EpsgCatalog.Transform(from, to, x, y, z);
            return new Coordinate(r[0], r[1], r[2]);
        }

        internal PanoramaPhoto PhotoOf(PubPhoto p) => new PanoramaPhoto
        {
            PhotoId = p.Id, Label = p.Label,
            Location = Convert(publication.Crs, currentCrs, p.X, p.Y, p.Z),
            LocationCRS = currentCrs.ToString()
        };

        // ---- WKT layers ----

        /// <summary>Stores a layer (replacing one of the same name). Refused, with a message in the
        /// layers panel and false, when the WKT does not parse or the srs is unknown.</summary>
        public bool AddWKTLayer(string layerName, string wkt, string srs, LegendParameters legend, string groupName, Options options)
        {
            if (!Check(layerName, wkt, srs, out int count)) return false;
            bool replaced = layers.RemoveAll(l => l.Name == layerName) > 0;
            var layer = new StandinLayer { Name = layerName, Legend = legend, FeatureCount = count };
            layer.wkt.Add(wkt); layer.srs.Add(srs);
            layers.Add(layer);
            layerMessage.Text = replaced ? "Layer " + layerName + " replaced." : "";
            RefreshLayers();
            return true;
        }

        /// <summary>Appends WKT to a stored layer; false when there is none or the WKT is refused.</summary>
        public bool AddWKTToWKTLayer(string layerName, string wkt, string srs, Options options)
        {
            StandinLayer layer = layers.FirstOrDefault(l => l.Name == layerName);
            if (layer == null || !Check(layerName, wkt, srs, out int count)) return false;
            layer.wkt.Add(wkt); layer.srs.Add(srs);
            layer.FeatureCount += count;
            RefreshLayers();
            return true;
        }

        /// <summary>Removes a stored layer; whether there was one.</summary>
        public bool RemoveLayer(string layerName)
        {
            bool removed = layers.RemoveAll(l => l.Name == layerName) > 0;
            if (removed) RefreshLayers();
            return removed;
        }

        /// <summary>Stand-in only: the stored layers by name, in the order they were added.</summary>
        public IReadOnlyDictionary<string, StandinLayer> GetStandinLayers()
        {
            var d = new Dictionary<string, StandinLayer>();
            foreach (StandinLayer l in layers) d[l.Name] = l;
            return d;
        }

        private bool Check(string layerName, string wkt, string srs, out int count)
        {
            count = 0;
            try
            {
                if (string.IsNullOrEmpty(layerName)) throw new FormatException("no layer name");
                int code = EpsgCatalog.ParseCode(srs);
                if (code < 0 || EpsgCatalog.Get(code) == null) throw new FormatException("unknown CRS '" + srs + "'");
                count = WktReader.CountFeatures(wkt);
                return true;
            }
            catch (FormatException e)
            {
                layerMessage.Text = "Layer " + layerName + " refused: " + e.Message;
                return false;
            }
        }

        private void RefreshLayers()
        {
            layersList.Items.Clear();
            foreach (StandinLayer l in layers) layersList.Items.Add(l.ToString());
        }
    }
}
