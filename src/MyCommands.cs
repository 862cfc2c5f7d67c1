/*
 * Defines the plugin's AutoCAD commands. Each one checks whether a panorama session is usable
 * through Common.CheckPanoramaViability, then opens a dialog, the panorama palette, the login
 * panel or a map pick. ShowPalette creates the palette set lazily, together with the PanoWindow
 * kept in Common.OrbitPanoControl; after that both are only shown or hidden. Hiding the palette,
 * or running OLogin while it is visible, removes the FOV, positions and measurements layers and
 * returns the web client to its login panel. OGetPano hands the map pick itself to
 * MouseEvents.iniciar.
 */
using System;
using System.Windows.Forms;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using System.Diagnostics;
using Orbit.Utils;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;
using Config = Orbit.Utils.Config;
using System.Runtime.InteropServices;
using Autodesk.AutoCAD.Windows;
using Window = Autodesk.AutoCAD.Windows.Window;
using Point2d = Autodesk.AutoCAD.Geometry.Point2d;
using Point3d = Autodesk.AutoCAD.Geometry.Point3d;

namespace Orbit
{
    public class MyCommands
    {
        /// <summary>
        /// Runs in the document context (Modal). Photo positions are drawn only when
        /// CheckPanoramaViability passes; otherwise a warning box is the only effect.
        /// </summary>
        [CUIInfo("Show/hide photo positions on map")]
        [CommandMethod("Orbit", "OPanoPos", CommandFlags.Modal)]
        public static void OPanoPos()
        {
            if (Logger.isInfoEnabled)
                Logger.log.Info("OPanoPos Begin");

            // Before any palette exists, viability is judged only from the saved server URL, user
            // name and password, so this branch can run before the palette is created.
            if (Common.CheckPanoramaViability())
            {
                Utils.CustomLayers.ShowPhotoPositions();

                // The layer-to-panorama dialog is built only once, here or in OLayer2Pano, whichever
                // runs first, and kept in MyPlugin.l2p. Both reuse that same instance.
                if (MyPlugin.l2p == null)
                {
                    MyPlugin.l2p = new AddLayer2PanoUI();
                }
            }
            else
            {
                if (Logger.isDebugEnabled)
                    Logger.log.Debug("No opened panorama");

                MessageBox.Show(Common.AcadWindow, "It is required to have an opened publication to run this tool", "Orbit Mobile Mapping", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

            if (Logger.isInfoEnabled)
                Logger.log.Info("OPanoPos End");
        }

        [CUIInfo("Select panorama photo")]
        [CommandMethod("Orbit", "OGetPano", CommandFlags.Session)]
        public static void OGetPano()
        {
            if (Logger.isInfoEnabled)
                Logger.log.Info("OGetPano Begin");

            try
            {
                // If there is no control yet, or the palette is hidden, the palette is shown. If
                // it is visible but no publication is loaded, the login panel opens. Otherwise the
                // map pick starts. ShowPalette assigns my_ps just before OrbitPanoControl, which
                // is why the else branch can read my_ps.Visible.
                if (Common.OrbitPanoControl == null)
                {
                    OShowPanoWin();
                }
                else
                {
                    if (!my_ps.Visible)
                    {
                        OShowPanoWin();
                    }
                    else
                    {
                        if (!Common.OrbitPanoControl.publicationLoaded)
                        {
                            OLogin();
                        }
                        else
                        {
                            MouseEvents.iniciar();
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Any exception from the branches above ends here as a message box owned by the
                // main window, and the flag reset below still runs.
                MessageBox.Show(Common.AcadWindow, ex.Message);
            }

            // Cleared on every exit, including after an exception. MouseEvents.iniciar reads this
            // flag during the pick to choose between opening a viewer at the point and loading a
            // photo into an existing viewer.
            Common.NewPanoWindow = false;
            if (Logger.isInfoEnabled)
                Logger.log.Info("OGetPano End");
        }

        [CUIInfo("Save measurement as feature")]
        [CommandMethod("Orbit", "OMeas2Layer", CommandFlags.Modal)]
        public static void OMeas2Layer()
        {
            if (Logger.isInfoEnabled)
                Logger.log.Info("OMeas2Layer Begin");

            if (Common.CheckPanoramaViability())
            {
                // A null Measurements value is treated as having no measurement to save, and no
                // dialog is created.
                if (Utils.CustomLayers.Measurements != null)
                {
                    Measure2LayerUI m2l = new Measure2LayerUI();

                    // The dialog is shown only when LoadCombo returns true and is disposed on both
                    // paths. A new instance is therefore built on each run, unlike the layer
                    // dialog in OLayer2Pano.
                    if (m2l.LoadCombo())
                    {
                        m2l.ShowDialog(Common.AcadWindow);
                        m2l.Close();
                    }

                    m2l.Dispose();
                }
                else
                {
                    if (Logger.isDebugEnabled)
                        Logger.log.Debug("No measurement present on map");

                    MessageBox.Show(Common.AcadWindow, "No measurement available to save as feature.", "Orbit Mobile Mapping", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            else
            {
                if (Logger.isDebugEnabled)
                    Logger.log.Debug("No opened panorama");

                MessageBox.Show(Common.AcadWindow, "It is required to have an opened panorama to run this tool", "Orbit Mobile Mapping", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

            if (Logger.isInfoEnabled)
                Logger.log.Info("OMeas2Layer End");
        }

        [CUIInfo("Load layer to panorama")]
        [CommandMethod("Orbit", "OLayer2Pano", CommandFlags.Modal)]
        public static void OLayer2Pano()
        {
            if (Logger.isInfoEnabled)
                Logger.log.Info("OLayer2Pano Begin");

            if (Common.CheckPanoramaViability())
            {
                string[] viewers = Common.OrbitPanoControl.OrbitWebClient.GetPanorama().GetViewerIds();
                // An open publication with no viewer gives an empty array, which leads to the same
                // warning as a failed viability check.
                if (viewers.Length > 0)
                {
		            // MyPlugin.l2p is the instance created by OPanoPos, or here when OPanoPos has not
		            // run yet. After the modal dialog returns it is hidden rather than disposed, so it
		            // can be shown again.
		            if (MyPlugin.l2p == null)
		            {
		                MyPlugin.l2p = new AddLayer2PanoUI();
		            }
		            // When LoadCombo returns false the dialog is not shown, and the instance is
		            // kept for the next call.
		            if(MyPlugin.l2p.LoadCombo())
		            {
                        MyPlugin.l2p.ShowDialog(Common.AcadWindow);
                        MyPlugin.l2p.Hide();
		            }
                }
                else
                {
                    if (Logger.isDebugEnabled)
                        Logger.log.Debug("No opened panorama");

                    MessageBox.Show(Common.AcadWindow, "It is required to have an opened panorama to run this tool", "Orbit Mobile Mapping", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            else
            {
                if (Logger.isDebugEnabled)
                    Logger.log.Debug("No opened panorama");

                MessageBox.Show(Common.AcadWindow, "It is required to have an opened panorama to run this tool", "Orbit Mobile Mapping", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

            if (Logger.isInfoEnabled)
                Logger.log.Info("OLayer2Pano End");
        }

        /// <summary>
        /// Has no CUIInfo attribute. Besides being typed, it is called directly by OGetPano and
        /// OLogin whenever the palette is missing or hidden.
        /// </summary>
        [CommandMethod("Orbit", "OShowPanoWin", CommandFlags.Session)]
        public static void OShowPanoWin()
        {
            if (Logger.isInfoEnabled)
                Logger.log.Info("OGetPano Begin");

            ShowPalette();

            if (Logger.isInfoEnabled)
                Logger.log.Info("OGetPano End");
        }

        /// <summary>
        /// Null until the first ShowPalette call; after that the same palette set is only made
        /// visible or hidden.
        /// </summary>
        internal static PaletteSet my_ps = null;

        internal static void ShowPalette()
        {
            if (my_ps == null)
            {
                // AutoCAD stores the palette set's docking and size settings under this Guid, so
                // it must stay fixed for saved layouts to be found again.
                my_ps = new PaletteSet("OShowPanoWin", new Guid("20130703-a945-b131-c372-000000000001"));
                my_ps.Name = "Orbit Mobile Mapping";
                Common.OrbitPanoControl = new PanoWindow();
                my_ps.MinimumSize = new System.Drawing.Size(400, 400);
                my_ps.KeepFocus = false;
                my_ps.StateChanged += new PaletteSetStateEventHandler(my_ps_StateChanged);
                Palette pal = my_ps.Add("", Common.OrbitPanoControl);
                pal.Name = my_ps.Name;
	        }
            // Runs both on first creation and on every later call, which is how a hidden palette
            // is brought back.
            my_ps.Visible = true;
        }

        internal static bool isHidden = true;

        /// <summary>
        /// Only the Hide transition has an effect. Unless CustomLayers.applicationQuitting is set,
        /// the FOV, positions and measurements layers are removed, the web client goes back to its
        /// login panel and menus are reloaded, so reopening the palette starts from login.
        /// </summary>
        static void my_ps_StateChanged(object sender, PaletteSetStateEventArgs e)
        {
            if (e.NewState == StateEventIndex.Hide)
            {
                isHidden = true;
                if (!Utils.CustomLayers.applicationQuitting)
                {
                    Utils.CustomLayers.RemoveFOVs();
                    Utils.CustomLayers.RemovePositionsLayer();
                    Utils.CustomLayers.RemoveMeasurementsLayer();
                    Common.OrbitPanoControl.OrbitWebClient.ShowLoginPanel();
		            Autodesk.AutoCAD.ApplicationServices.Application.ReloadAllMenus();
                }
            }
        }

        static CRS crs = new CRS();

        [CUIInfo("Show login window to change credentials")]
        [CommandMethod("Orbit", "OLogin", CommandFlags.Session)]
        public static void OLogin()
        {
            if (Logger.isInfoEnabled)
                Logger.log.Info("OLogin Begin");


            if (Common.OrbitPanoControl == null)
            {
                OShowPanoWin();
            }
            else
            {
                if (!my_ps.Visible)
                {
                    OShowPanoWin();
                }
                else
                {

                    Utils.CustomLayers.RemoveFOVs();
                    Utils.CustomLayers.RemovePositionsLayer();
                    Utils.CustomLayers.RemoveMeasurementsLayer();
                    Autodesk.AutoCAD.ApplicationServices.Application.ReloadAllMenus();
                    Common.OrbitPanoControl.OrbitWebClient.ShowLoginPanel();
                }
            }
            
            if (Logger.isInfoEnabled)
                Logger.log.Info("OLogin End");
        }


        [CommandMethod("Orbit", "OHelp", CommandFlags.Modal)]
        [CUIInfo("Orbit Mobile Mapping Help")]
        public static void OHelp()//Open Help URL
        {
            if (Logger.isInfoEnabled)
                Logger.log.Info("OHelp Begin");

            // Returns an empty string when the key is missing or the configuration failed to load,
            // which leads to the error box below.
            string helpURL = Config.GetConfigKey("helpURL");

            if (!string.IsNullOrEmpty(helpURL))
            {
                if (Logger.isDebugEnabled)
                    Logger.log.Debug("Help URL was: " + helpURL);

                Process.Start(helpURL);
            }
            else
            {
                if (Logger.isDebugEnabled)
                    Logger.log.Debug("Help URL was empty");

                MessageBox.Show(Common.AcadWindow, "ERROR " + ErrorCodes.HELP_NO_HELPURL_ERROR + ": Could not open Orbit Mobile Mapping help", "Orbit Mobile Mapping", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }

            if (Logger.isInfoEnabled)
                Logger.log.Info("OHelp End");
        }
    }
}
