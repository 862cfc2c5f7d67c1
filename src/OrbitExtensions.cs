/*
 * Hosts an Orbit web client panorama viewer inside a WinForms user control and forwards its events
 * to map layers, overlays and commands elsewhere in the plugin. The constructor builds the client
 * as a docked child, initializes it with this control as its container, then publishes the control
 * in Common.OrbitPanoControl, through which several handlers reach the client. ProcessOrbitReady
 * subscribes the handlers and starts the license check; a granted license sets orbitReady, and a
 * loaded publication may switch the active CRS. Viewer events refresh field-of-view cones and
 * overlays, measurement events mirror the current measurement on a layer, and snapshot events save
 * a JPEG. A resource class at the end exposes embedded byte-array resources through a lazily
 * created ResourceManager.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using Orbit.Utils;

namespace Orbit
{
    /// <summary>
    /// Docked user control that owns one OrbitWebClient child and acts as its container; it also
    /// registers itself as the shared Common.OrbitPanoControl.
    /// </summary>
    public class PanoWindow : UserControl, OrbitWebClientContainer
    {
        /// <summary>
        /// Becomes true only in ProcessLicenseGranted, after a license check reports the license as
        /// granted; nothing in this class resets it.
        /// </summary>
        internal bool orbitReady;
        /// <summary>
        /// Tracks the outcome of the most recent LoadPublication event: true on success, false on
        /// failure.
        /// </summary>
        internal bool publicationLoaded;
        private IContainer components;
        /// <summary>
        /// Created in InitializeComponent, so it is null until the constructor has run that method;
        /// Dispose removes and disposes it.
        /// </summary>
        internal OrbitWebClient OrbitWebClient;

        /// <summary>
        /// Static, so every PanoWindow shares one CRS instance; LoadPublication compares its value
        /// with the publication's CRS.
        /// </summary>
        private static CRS crs = new CRS();


        /// <summary>
        /// Order matters: InitializeComponent creates the client field, CreateViewer then calls
        /// into it, and only afterwards is the control published in Common.
        /// </summary>
        public PanoWindow()
        {
            if (Logger.isInfoEnabled)
                Logger.log.Info("PanoWindow Ctor. Begin");

            InitializeComponent();
            // Needs OrbitWebClient to be non-null, which is why it follows InitializeComponent.
            CreateViewer();

            // Handlers such as CheckLicense and LoadPublication reach the client through this
            // static rather than through this instance, so it must point here before they fire.
            Common.OrbitPanoControl = this;

            if (Logger.isInfoEnabled)
                Logger.log.Info("PanoWindow Ctor. End");
        }

        /// <summary>
        /// Switches client debugging to follow the logger's debug level, logs release details, and
        /// hands this control to the client as its container.
        /// </summary>
        private void CreateViewer()
        {
            if (Logger.isInfoEnabled)
                Logger.log.Info("PanoWindow CreateViewer Begin");

            //Init OrbitWebClient
            OrbitWebClient.SetDebug(Logger.isDebugEnabled);
            if (Logger.isDebugEnabled)
                Logger.log.Debug("Initializing the Orbit Web Client");

            if (Logger.isDebugEnabled)
                Logger.log.Debug("Release version: " + OrbitWebClient.GetDotNetReleaseVersion());
            
            if (Logger.isDebugEnabled)
                Logger.log.Debug("Release date: " + OrbitWebClient.GetDotNetReleaseDate());

            // Passes this control as the container; event handlers are only attached later, in
            // ProcessOrbitReady.
            OrbitWebClient.InitializeOrbit(this);

            if (Logger.isInfoEnabled)
                Logger.log.Info("PanoWindow CreateViewer End");
        }

        /// <summary>
        /// Attaches every event handler and then starts the license check; the handlers are
        /// attached first so the license result is not missed.
        /// </summary>
        public void ProcessOrbitReady(OrbitWebClient orbit)
        {
            if (Logger.isInfoEnabled)
                Logger.log.Info("PanoWindow ProcessOrbitReady Begin");

            // Any exception here is logged and swallowed; steps after the failing one are skipped,
            // so a failure before CheckLicense leaves orbitReady false.
            try
            {
                //Set OrbitWebClient event handlers
                OrbitWebClient.CheckLicenseEvents += CheckLicense;
                OrbitWebClient.LoadPublicationEvents += LoadPublication;
                // Viewer-level events come from the panorama object rather than the client itself.
                OrbitWebClient.GetPanorama().OpenPanoramaViewerEvents += OpenPanoramaViewer;
                OrbitWebClient.GetPanorama().ClosePanoramaViewerEvents += ClosePanoramaViewer;
                OrbitWebClient.GetPanorama().ChangePanoramaViewerPhotoEvents += ChangePanoramaViewerPhoto;
                OrbitWebClient.GetPanorama().ChangePanoramaViewerStateEvents += ChangePanoramaViewerState;
                OrbitWebClient.GetPanorama().MeasureStartEvents += MeasureStartEvent;
                OrbitWebClient.GetPanorama().MeasureStopEvents += MeasureStopEvent;
                OrbitWebClient.GetPanorama().MeasureUpdateEvents += MeasureUpdateEvent;
                OrbitWebClient.GetPanorama().MeasureCompleteEvents += MeasureCompleteEvent;
                OrbitWebClient.GetPanorama().MeasureClearEvents += MeasureClearEvent;
                OrbitWebClient.GetPanorama().UpdatePanoramaViewerSnapshotEvents += UpdatePanoramaViewerSnapshot;
                OrbitWebClient.GetPanorama().AddPanoramaViewerEvents += AddPanoramaViewer;

                //Set orbit client license
                if (Logger.isDebugEnabled)
                    Logger.log.Debug("Setting license parameters");
                // Developer and product ids are set before CheckLicense, which is the call that
                // triggers the CheckLicense event.
                OrbitWebClient.SetDeveloperId("YOUR_DEVELOPER_ID");
                OrbitWebClient.SetProductId("YOUR_PRODUCT_ID");
                OrbitWebClient.CheckLicense();

                if (Logger.isDebugEnabled)
                    Logger.log.Debug("Orbit Client Ready");
            }
            catch (Exception exception)
            {
                // Exceptions are written to the error log only and are not rethrown to the caller.
                if (Logger.isErrorEnabled)
                    Logger.log.Error("ProcessOrbitReady", exception);
            }

            if (Logger.isInfoEnabled)
                Logger.log.Info("PanoWindow ProcessOrbitReady End");
        }

        /// <summary>
        /// Handles the license result: a granted license marks the control ready, a revoked one is
        /// logged as an error, and any other outcome is only traced in the Begin and End log
        /// entries.
        /// </summary>
        private void CheckLicense(OrbitWebClient orbitWebClient, CheckLicenseEvent e)
        {
            // Applied before the grant check, so the setting is in place whatever the license
            // outcome.
            Common.OrbitPanoControl.OrbitWebClient.SetSetting("ApplyStartupParametersOnLoad", "false");

            if (Logger.isInfoEnabled)
                Logger.log.Info("PanoWindow CheckLicense Begin");

            if (e.IsGranted())
            {
                if (Logger.isDebugEnabled)
                    Logger.log.Debug("The license has been granted");

                if (Logger.isDebugEnabled)
                    Logger.log.Debug(" > StatusCode = " + e.GetStatusCode());
                if (Logger.isDebugEnabled)
                    Logger.log.Debug(" > LicenseType = " + e.GetLicenseType());

                // Each licensed module name is logged separately.
                foreach (String licenceModule in e.GetLicenseModules())
                {
                    if (Logger.isDebugEnabled)
                        Logger.log.Debug(" > LicenseModules = " + licenceModule);
                }
                // Only the granted branch reaches this, so orbitReady stays false on revocation.
                ProcessLicenseGranted();
            }
            else if (e.IsRevoked())
            {
                // No state changes on revocation; orbitReady keeps its previous value.
                if (Logger.isErrorEnabled)
                    Logger.log.Error("The license has been revoked");

                if (Logger.isErrorEnabled)
                    Logger.log.Error(" > StatusCode = " + e.GetStatusCode());
            }

            if (Logger.isInfoEnabled)
                Logger.log.Info("PanoWindow CheckLicense End");
        }

        private void ProcessLicenseGranted()
        {
            if (Logger.isInfoEnabled)
                Logger.log.Info("PanoWindow ProcessLicenseGranted Begin");

            orbitReady = true;

            if (Logger.isInfoEnabled)
                Logger.log.Info("PanoWindow ProcessLicenseGranted End");
        }

        /// <summary>
        /// On success marks the publication loaded and may change the client's active CRS; on
        /// failure clears the flag and tells the user through a modal message.
        /// </summary>
        private void LoadPublication(OrbitWebClient owc, LoadPublicationEvent e)
        {
            if (Logger.isInfoEnabled)
                Logger.log.Info("PanoWindow LoadPublication Begin");

            if (e.IsSuccess())
            {
                if (Logger.isDebugEnabled)
                    Logger.log.Debug("Got a LoadPublication success event");

                publicationLoaded = true;

                Config.GetFovColor();
                // All three values are strings; publicationCRS and currentdefault come from the
                // client, auto from the shared CRS object.
                String publicationCRS = Common.OrbitPanoControl.OrbitWebClient.GetPublicationCRS();
                String auto = crs.GetCRS().ToString();
                String currentdefault = Common.OrbitPanoControl.OrbitWebClient.GetCRS();

                // Convert.ToInt32 throws if auto is not numeric. Example: auto "31370" and
                // publication "3857" differ and 31370 > -1, so the CRS becomes "4326"; with auto
                // "-1" this branch is skipped.
                if (publicationCRS != auto && Convert.ToInt32(auto) > -1)
                {
                    try
                    {
                        Common.OrbitPanoControl.OrbitWebClient.SetCRS("4326");
                    }
                    catch (Exception ex)
                    {
                        if (Logger.isErrorEnabled)
                            Logger.log.Error("PanoWindow LoadPublication SetCRS", ex);
                    }
                }

                // Example: auto "31370", publication "31370" and current "4326" make the client
                // switch to "31370"; when the current CRS already matches, nothing is set.
                if (publicationCRS == auto && publicationCRS != currentdefault)
                {
                    try
                    {
                        Common.OrbitPanoControl.OrbitWebClient.SetCRS(publicationCRS);
                    }
                    catch (Exception ex)
                    {
                        if (Logger.isErrorEnabled)
                            Logger.log.Error("PanoWindow LoadPublication SetCRS", ex);
                    }
                }

            }
            else
            {
                // Publication failure does not touch orbitReady; only the publication flag is
                // cleared.
                publicationLoaded = false;

                if (Logger.isDebugEnabled)
                    Logger.log.Debug("Got a LoadPublication failure event");

                // The AutoCAD window is passed as owner so the dialog is modal to it.
                MessageBox.Show(Common.AcadWindow, "The publication you want to load does not exist. Please select another one in the configuration window.", "Orbit Mobile Mapping", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }

            if (Logger.isInfoEnabled)
                Logger.log.Info("PanoWindow LoadPublication End");
        }

        /// <summary>
        /// Besides logging, makes sure the copy-measurement-to-clipboard control is visible
        /// whenever a viewer opens.
        /// </summary>
        private void OpenPanoramaViewer(OrbitWebClient owc, OpenPanoramaViewerEvent e)
        {
            if (Logger.isInfoEnabled)
                Logger.log.Info("PanoWindow Got a OpenPanoramaViewer event on '" + e.GetViewerId() + "' viewer");

            //check if measurement point can be transfered to the clipboard at panoviewer startup
            //and turn it visible if not already set
            if(!Common.OrbitPanoControl.OrbitWebClient.GetCopyMeasurementToClipboardVisible())
                Common.OrbitPanoControl.OrbitWebClient.SetCopyMeasurementToClipboardVisible(true);
        }

        /// <summary>
        /// Raises the Common.NewPanoWindow flag before running the OGetPano command.
        /// </summary>
        private void AddPanoramaViewer(OrbitWebClient orbitWebClient, AddPanoramaViewerEvent e)
        {
            if (Logger.isInfoEnabled)
                Logger.log.Info("PanoWindow Got a AddPanoramaViewer event");

            Common.NewPanoWindow = true;
            MyCommands.OGetPano();
        }

        /// <summary>
        /// Removes the closed viewer's field-of-view cone, redraws the remaining cones and
        /// refreshes overlays.
        /// </summary>
        private void ClosePanoramaViewer(OrbitWebClient owc, ClosePanoramaViewerEvent e)
        {
            if (Logger.isInfoEnabled)
                Logger.log.Info("PanoWindow Got a ClosePanoramaViewer event on '" + e.GetViewerId() + "' viewer");

            // Viewer ids must be integer strings here; Convert.ToInt32 throws FormatException
            // otherwise.
            Utils.CustomLayers.RemoveFOV(Convert.ToInt32(e.GetViewerId()));
            Utils.CustomLayers.ShowFOVs();
            // Overlays are refreshed after the cone layer changes so the map matches the remaining
            // viewers. Before OPanoPos or OLayer2Pano there is no dialog and nothing overlaid.
            if (MyPlugin.l2p != null)
                MyPlugin.l2p.UpdateOverlays();
        }

        /// <summary>
        /// Redraws the field-of-view cones, re-applies the stored pan angle and refreshes overlays
        /// when a viewer shows a new photo.
        /// </summary>
        private void ChangePanoramaViewerPhoto(OrbitWebClient owc, ChangePanoramaViewerPhotoEvent e)
        {
            if (Logger.isInfoEnabled)
                Logger.log.Info("PanoWindow ChangePanoramaViewerPhoto Begin");

            if (Logger.isDebugEnabled)
            {
                Logger.log.Debug("ViewerId = '" + e.GetViewerId() + "'");
                Logger.log.Debug("PanoramaPhoto '" + e.GetPanoramaPhoto().PhotoId + "'");
            }

            Utils.CustomLayers.ShowFOVs();
            
            //get current viewer id even if is a older viewer id (ChangePanoramaViewerPhoto is called consoled after)
            String[] viewersId = Common.OrbitPanoControl.OrbitWebClient.GetPanorama().GetViewerIds();
            // Takes the last id in the list, not e.GetViewerId(); with ids ["1","2"] the pan is
            // set on viewer "2" even if the event came from "1".
            int idx = viewersId.Length - 1;
            // Common.angle is applied as the pan of that viewer.
            Common.OrbitPanoControl.OrbitWebClient.GetPanorama().GetViewer(viewersId[idx]).SetPan(Common.angle);

            if (MyPlugin.l2p != null)
                MyPlugin.l2p.UpdateOverlays();

            if (Logger.isInfoEnabled)
                Logger.log.Info("PanoWindow ChangePanoramaViewerPhoto End");
        }

        /// <summary>
        /// Redraws field-of-view cones when a viewer's pan, tilt or FOV changes, but only if that
        /// viewer has a photo.
        /// </summary>
        private void ChangePanoramaViewerState(OrbitWebClient owc, ChangePanoramaViewerStateEvent e)
        {
            if (Logger.isInfoEnabled)
                Logger.log.Info("PanoWindow ChangePanoramaViewerState Begin");

            // Uses the instance field, unlike other handlers that go through
            // Common.OrbitPanoControl; returning here skips the End log entry.
            if (OrbitWebClient.GetPanorama().GetViewer(e.GetViewerId()).GetPhoto() == null)
            {
                if (Logger.isDebugEnabled)
                    Logger.log.Debug("Viewer has no photo loaded");

                return;
            }
            
            if (Logger.isDebugEnabled)
            {
                if (Logger.isDebugEnabled)
                    Logger.log.Debug("ViewerId = '" + e.GetViewerId() + "'");
                if (Logger.isDebugEnabled)
                    Logger.log.Debug("Angles = " + e.GetPan() + "; " + e.GetTilt() + "; " + e.GetFOV());
            }

            // Cones are only redrawn for viewers with a photo loaded, because of the early return
            // above.
            Utils.CustomLayers.ShowFOVs();
            
            if (Logger.isInfoEnabled)
                Logger.log.Info("PanoWindow ChangePanoramaViewerState End");
        }

        /// <summary>
        /// Shows a save dialog for the snapshot and lets the user pick a directory and a file name to save it as JPEG
        /// </summary>
        private void UpdatePanoramaViewerSnapshot(OrbitWebClient orbitWebClient, UpdatePanoramaViewerSnapshotEvent e)
        {
            if (Logger.isInfoEnabled)
                Logger.log.Info("PanoWindow UpdatePanoramaViewerSnapshot Begin");

            // The viewer returns the snapshot as a Base64 string; Convert.FromBase64String throws
            // FormatException on invalid input.
            byte[] image = Convert.FromBase64String(orbitWebClient.GetPanorama().GetViewer(e.GetViewerId()).GetSnapshot());

            using (MemoryStream memoryStream = new MemoryStream(image))
            using (Image outputImage = Image.FromStream(memoryStream))
            using (SaveFileDialog saveFileDialog = new SaveFileDialog())
            {
                saveFileDialog.AddExtension = true;
                saveFileDialog.CheckPathExists = true;
                saveFileDialog.DefaultExt = ".jpg";
                saveFileDialog.Filter = @"JPEG Files (*.jpg)|*.jpg|All Files (*.*)|*.*";
                saveFileDialog.OverwritePrompt = true;
                // The dialog result is not checked; a cancelled dialog leaves FileName empty,
                // which the next test catches.
                saveFileDialog.ShowDialog();
                // Returning inside the using blocks still disposes the stream, image and dialog,
                // but skips the End log entry.
                if (String.IsNullOrEmpty(saveFileDialog.FileName))
                    return;

                // Always written as JPEG, whatever extension the user typed.
                outputImage.Save(saveFileDialog.FileName, System.Drawing.Imaging.ImageFormat.Jpeg);
            }

            if (Logger.isInfoEnabled)
                Logger.log.Info("PanoWindow UpdatePanoramaViewerSnapshot End");
        }
        /// <summary>
        /// A new measurement starts by removing the existing measurements layer, so earlier results
        /// disappear from the map.
        /// </summary>
        private static void MeasureStartEvent(OrbitWebClient owc, MeasureStartEvent e)
        {
            if (Logger.isInfoEnabled)
                Logger.log.Info("Got a MeasureStartEvent event, mode = '" + e.GetMode() + "'");
            
            Utils.CustomLayers.RemoveMeasurementsLayer();
        }

        private static void MeasureStopEvent(OrbitWebClient owc, MeasureStopEvent e)
        {
            if (Logger.isInfoEnabled)
                Logger.log.Info("Got a MeasureStopEvent event, mode = '" + e.GetMode() + "'");
        }

        /// <summary>
        /// Each intermediate update makes sure the measurements layer is shown and pushes the
        /// current properties to it.
        /// </summary>
        private static void MeasureUpdateEvent(OrbitWebClient owc, MeasureUpdateEvent e)
        {
            if (Logger.isInfoEnabled)
                Logger.log.Info("Got a MeasureUpdateEvent event, mode = '" + e.GetMode() + "'");

            PrintMeasureProperties(e.GetProperties());

            Utils.CustomLayers.ShowMeasurements();
            // Guards the case where Measurements is still null after ShowMeasurements.
            if (Utils.CustomLayers.Measurements != null)
                Utils.CustomLayers.Measurements.SetMeasurement(e.GetProperties());
        }

        /// <summary>
        /// Same handling as an update, applied to the final measurement.
        /// </summary>
        private static void MeasureCompleteEvent(OrbitWebClient owc, MeasureCompleteEvent e)
        {
            if (Logger.isInfoEnabled)
                Logger.log.Info("Got a MeasureCompleteEvent event, mode = '" + e.GetMode() + "'");

            PrintMeasureProperties(e.GetProperties());

            Utils.CustomLayers.ShowMeasurements();
            if (Utils.CustomLayers.Measurements != null)
                Utils.CustomLayers.Measurements.SetMeasurement(e.GetProperties());
        }

        /// <summary>
        /// Clearing in the viewer removes the measurements layer as well.
        /// </summary>
        private static void MeasureClearEvent(OrbitWebClient owc, MeasureClearEvent e)
        {
            if (Logger.isInfoEnabled)
                Logger.log.Info("Got a MeasureClearEvent event, mode = '" + e.GetMode() + "'");
            
            Utils.CustomLayers.RemoveMeasurementsLayer();
        }

        /// <summary>
        /// Debug trace of a measurement; negative numeric values are treated as absent and are not
        /// logged.
        /// </summary>
        private static void PrintMeasureProperties(MeasureProperties properties)
        {
            // Exits at once when debug logging is off, so none of the getters below are called.
            if (!Logger.isDebugEnabled)
                return;

            if (properties.GetCoordinate() != null && Logger.isDebugEnabled)
                Logger.log.Debug("  > Coordinate = " + properties.GetCoordinate());

            List<Coordinate> coordinates = properties.GetCoordinates();

            if (coordinates != null)
                foreach (Coordinate coordinate in coordinates)
                {
                    if (Logger.isDebugEnabled)
                        Logger.log.Debug("  > Coordinates = " + coordinate);
                }

            // Example: ErrorXYZ of -1 is skipped, while 0 or 0.25 is logged.
            if (properties.GetErrorXYZ() >= 0 && Logger.isDebugEnabled)
                Logger.log.Debug("  > ErrorXYZ = " + properties.GetErrorXYZ());

            if (properties.GetErrorXY() >= 0 && Logger.isDebugEnabled)
                Logger.log.Debug("  > ErrorXY = " + properties.GetErrorXY());

            if (properties.GetErrorZ() >= 0 && Logger.isDebugEnabled)
                Logger.log.Debug("  > ErrorZ = " + properties.GetErrorZ());

            if (properties.GetLengthXY() >= 0 && Logger.isDebugEnabled)
                Logger.log.Debug("  > LengthXY = " + properties.GetLengthXY());

            if (properties.GetLengthXYZ() >= 0 && Logger.isDebugEnabled)
                Logger.log.Debug("  > LengthXYZ = " + properties.GetLengthXYZ());

            if (properties.GetHeight() >= 0 && Logger.isDebugEnabled)
                Logger.log.Debug("  > Height = " + properties.GetHeight());

            if (properties.GetAreaXY() >= 0 && Logger.isDebugEnabled)
                Logger.log.Debug("  > AreaXY = " + properties.GetAreaXY());

            if (properties.GetAreaXYZ() >= 0 && Logger.isDebugEnabled)
                Logger.log.Debug("  > AreaXYZ = " + properties.GetAreaXYZ());
        }
        

        /// <summary>
        /// Removes and disposes the web client whether or not disposing is true, then releases
        /// designer components only when disposing.
        /// </summary>
        protected override void Dispose(Boolean disposing)
        {
            if (OrbitWebClient != null)
            {
                Controls.Remove(OrbitWebClient);
                OrbitWebClient.Dispose();
            }
            
            // Managed designer components are released only on an explicit Dispose call.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            
            // Base disposal runs last, after the child client has been removed from Controls.
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the web client, docks it to fill this control and adds it as the single child;
        /// layout is suspended while both are sized.
        /// </summary>
        private void InitializeComponent()
        {
            this.OrbitWebClient = new OrbitWebClient();
            this.SuspendLayout();

            this.OrbitWebClient.Dock = DockStyle.Fill;
            this.OrbitWebClient.Location = new Point(0, 0);
            this.OrbitWebClient.Name = "OrbitWebClient";
            this.OrbitWebClient.Size = new Size(300, 300);
            this.OrbitWebClient.TabIndex = 0;

            this.Controls.Add(this.OrbitWebClient);
            this.Name = "PanoWindow";
            this.Size = new Size(300, 300);
            this.ResumeLayout(false);
        }
    }
}

namespace Orbit.Properties
{
    /// <summary>
    /// Strongly typed accessor for the Orbit.Properties.Resources resource set, giving read-only
    /// access to embedded byte arrays.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    internal class Resources {
        /// <summary>
        /// Created lazily on first use of ResourceManager and cached for all later lookups.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;
        
        /// <summary>
        /// Null until Culture is set; lookups with a null culture fall back to the current UI
        /// culture.
        /// </summary>
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                // There is no locking, so concurrent first calls may each build a manager; the
                // last assignment is the one kept.
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Orbit.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                // Getter and setter share the static field, so a change affects every later lookup
                // in this class.
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Byte[].
        /// </summary>
        internal static byte[] log4net {
            get {
                // GetObject returns null for a missing resource, and the cast then yields null
                // rather than throwing.
                object obj = ResourceManager.GetObject("log4net", resourceCulture);
                return ((byte[])(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Byte[].
        /// </summary>
        internal static byte[] Orbit_AMAP {
            get {
                // Same lookup pattern as log4net, with the key Orbit_AMAP.
                object obj = ResourceManager.GetObject("Orbit_AMAP", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Byte[].
        /// </summary>
        internal static byte[] Orbit_AMAP_dll {
            get {
                // Same lookup pattern, keyed by Orbit_AMAP_dll.
                object obj = ResourceManager.GetObject("Orbit_AMAP_dll", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Byte[].
        /// </summary>
        internal static byte[] webclient_api {
            get {
                // Same lookup pattern, keyed by webclient_api.
                object obj = ResourceManager.GetObject("webclient_api", resourceCulture);
                return ((byte[])(obj));
            }
        }
    }
}
