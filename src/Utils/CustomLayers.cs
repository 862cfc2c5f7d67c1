/*
 * Keeps the static photo-position, field-of-view and measurement layers and the AutoCAD event
 * handlers that redraw them. The Show methods create a layer on first use and call UpdateEvents,
 * which detaches every handler and reattaches it to the active document, recorded in eventsDoc.
 * View changes, cursor moves that shift VIEWCTR, and document switches redraw or drop the layers,
 * while QNEW, OPEN and CLOSE tear everything down. LineJigger lets the user drag a line from a
 * point and returns its angle.
 */
#pragma warning disable 1591
using System;
using System.Reflection;
using System.Windows.Forms;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Customization;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Orbit.Utils;

namespace Orbit.Utils
{
    class CustomLayers
    {
        /// <summary>
        /// Set when QUIT starts and cleared when QUIT ends or is aborted. While it is true, the
        /// Show methods and docManager_DocumentActivated do nothing.
        /// </summary>
        internal static bool applicationQuitting = false;
        /// <summary>
        /// GetCRS returning -1 selects the publication-CRS half of the comparison in
        /// docManager_DocumentActivated.
        /// </summary>
        private static CRS crs = new CRS();

        /// <summary>
        /// Each layer stays null until its Show method creates it, and every remove path in this
        /// class sets it back to null.
        /// </summary>
        private static Orbit.CustomLayers.FOVs FOVs = null;
        private static Orbit.CustomLayers.PhotoPositions PhotoPositions = null;
        internal static Orbit.CustomLayers.Measurements Measurements = null;

        /// <summary>
        /// DocumentActivated belongs to the document manager and is added only once per process.
        /// The other five handlers are added on every call, so RemoveActiveViewEvents must run
        /// first or they would be subscribed twice. An active document is required, since doc is
        /// dereferenced.
        /// </summary>
        private static void SetupActiveViewEvents()
        {
            if (ehDocActivate == null)
            {
                var docManager = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager;
                ehDocActivate = new DocumentCollectionEventHandler(docManager_DocumentActivated);
                docManager.DocumentActivated += ehDocActivate; 
            }

            // QuitAborted is application-level but is grouped with the per-document handlers,
            // because RemoveActiveViewEvents detaches it together with them.
            ehAppQuitAbort = new System.EventHandler(Application_QuitAborted);
            Autodesk.AutoCAD.ApplicationServices.Core.Application.QuitAborted += ehAppQuitAbort;

            Autodesk.AutoCAD.ApplicationServices.Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            eventsDoc = doc;

            ehViewChange = new System.EventHandler(doc_ViewChanged);
            doc.ViewChanged += ehViewChange;

            ehDocCmd = new CommandEventHandler(doc_CommandWillStart);
            doc.CommandWillStart += ehDocCmd;

            ehDocCmdEnd = new CommandEventHandler(doc_CommandEnded);
            doc.CommandEnded += ehDocCmdEnd;

            ehPointMonitor = new PointMonitorEventHandler(Editor_PointMonitor);
            doc.Editor.PointMonitor += ehPointMonitor;
        }

        #region Drawing Events Methods
        private static EventHandler ehAppQuitAbort = null;
        private static EventHandler ehViewChange = null;
        private static CommandEventHandler ehDocCmd = null;
        private static CommandEventHandler ehDocCmdEnd = null;
        private static PointMonitorEventHandler ehPointMonitor = null;
        /// <summary>
        /// The document the per-document handlers were added to.
        /// </summary>
        private static Autodesk.AutoCAD.ApplicationServices.Document eventsDoc = null;

        private static DocumentCollectionEventHandler ehDocActivate = null;
        /// <summary>
        /// The last view center seen by Editor_PointMonitor. It starts at the origin, so the first
        /// sample away from it triggers a redraw.
        /// </summary>
        private static Point3d oldViewCenter = new Point3d(0.0, 0.0, 0.0);

        /// <summary>
        /// Clears the quit flag once a QUIT command has ended, so Show calls and document switches
        /// work again if the application stays open.
        /// </summary>
        private static void doc_CommandEnded(object sender, CommandEventArgs e)
        {
            if (e.GlobalCommandName.Equals("QUIT", StringComparison.InvariantCultureIgnoreCase))
            {
                applicationQuitting = false;
            }

        }

        /// <summary>
        /// Drops all layers when the drawing has a CRS (not -1) that differs from the client's
        /// GetCRS, or when it has none and GetCRS differs from the publication CRS. For example,
        /// drawing 100 with client 100 keeps them, while drawing -1 with client 200 and publication
        /// 100 drops them.
        /// </summary>
        private static void docManager_DocumentActivated(object sender, DocumentCollectionEventArgs e)
        {
            if (applicationQuitting)
            {
                return;
            }

            int currentDocumentCrs = crs.GetCRS();
            int newDocumentCrs = Convert.ToInt32(Common.OrbitPanoControl.OrbitWebClient.GetCRS());
            int publicationCrs = Convert.ToInt32(Common.OrbitPanoControl.OrbitWebClient.GetPublicationCRS()); 

            if ((currentDocumentCrs != -1 && currentDocumentCrs != newDocumentCrs) || (currentDocumentCrs == -1 && newDocumentCrs != publicationCrs))
            {
                // UpdateEvents runs here and again below. RemoveFOVs detaches all handlers, so the
                // second call is what leaves them attached to the newly active document.
                UpdateEvents();
                if (PhotoPositions != null)
                {
                    RemovePositionsLayer();
                }
                if (FOVs != null)
                {
                    RemoveFOVs();
                }
                if (Measurements != null)
                {
                    RemoveMeasurementsLayer();
                }

                PhotoPositions = null;
                FOVs = null;
                Measurements = null;
            }
            else if(Measurements!= null)
            {
                // When the CRS matches, measurements are kept and told of the new document through
                // ChangeDocument; FOVs get the same call below.
                Measurements.ChangeDocument(); 
            }

            UpdateEvents();

            if (FOVs != null)
            {
                FOVs.ChangeDocument();
            }

            // Photo positions are removed on every activation that gets this far, even when the
            // CRS matches, so ShowPhotoPositions has to run again in the new document.
            if (PhotoPositions != null)
            {
                RemovePositionsLayer();
            }
        }

        /// <summary>
        /// QUIT only raises the flag. QNEW, OPEN and CLOSE each run the same teardown: detach
        /// handlers, clear all three layers, delete the pano overlays, reload menus and show the
        /// login panel.
        /// </summary>
        private static void doc_CommandWillStart(object sender, CommandEventArgs e)
        {
            if (e.GlobalCommandName.Equals("QUIT", StringComparison.InvariantCultureIgnoreCase))
            {
                applicationQuitting = true;
            }
            else if (e.GlobalCommandName.Equals("QNEW", StringComparison.InvariantCultureIgnoreCase) || e.GlobalCommandName.Equals("OPEN", StringComparison.InvariantCultureIgnoreCase))
            {
                if (Logger.isInfoEnabled)
                {
                    Logger.log.Info("New doc");
                }
                // RemoveFOVs detaches the handlers again. The repeat has no effect because the
                // first call nulls every handler field.
                RemoveActiveViewEvents();
                RemoveFOVs();
                RemovePositionsLayer();
                RemoveMeasurementsLayer();
                // l2p is null until OPanoPos first runs, and then there are no overlays.
                if (MyPlugin.l2p != null) MyPlugin.l2p.DeleteOverlays();
                // ReloadAllMenus loads the saved menu files, where ShowPhotoPositions leaves the
                // normal OPanoPos icon, so a toolbar still showing the black icon reverts.
                Autodesk.AutoCAD.ApplicationServices.Application.ReloadAllMenus();
                PhotoPositions = null;
                FOVs = null;
                Measurements = null;
                Common.OrbitPanoControl.OrbitWebClient.ShowLoginPanel();
            }
            else if (e.GlobalCommandName.Equals("CLOSE", StringComparison.InvariantCultureIgnoreCase))
            {
                // Same teardown as for QNEW and OPEN.
                RemoveActiveViewEvents();
                RemoveFOVs();
                RemovePositionsLayer();
                RemoveMeasurementsLayer();
                if (MyPlugin.l2p != null) MyPlugin.l2p.DeleteOverlays();
                Autodesk.AutoCAD.ApplicationServices.Application.ReloadAllMenus();
                PhotoPositions = null;
                FOVs = null;
                Measurements = null;
                Common.OrbitPanoControl.OrbitWebClient.ShowLoginPanel();
            }
        }

        private static void Application_QuitAborted(object sender, System.EventArgs e)
        {
            if (Logger.isDebugEnabled)
            {
                Logger.log.Debug("Application_QuitAborted"); 
            }
            applicationQuitting = false;
        }

        /// <summary>
        /// Fires on every cursor move, so it redraws photo positions only when the X or Y of
        /// VIEWCTR has changed since the last sample; Z is ignored. For example, a change from
        /// (10,5,0) to (12,5,0) redraws once and stores the new center, and further samples at
        /// (12,5,0) do nothing.
        /// </summary>
        private static void Editor_PointMonitor( object sender, PointMonitorEventArgs e)
        { 
            if (Logger.isDebugEnabled)
            {
                Logger.log.Debug("Editor_PointMonitor");
            }
            Autodesk.AutoCAD.Geometry.Point3d currentViewCenter = (Autodesk.AutoCAD.Geometry.Point3d)Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("VIEWCTR");

            if (currentViewCenter.X != oldViewCenter.X || currentViewCenter.Y != oldViewCenter.Y )
            {
                if (PhotoPositions != null)
                {
                    PhotoPositions.Draw(); 
                }
                oldViewCenter = currentViewCenter; 
            }
        }

        /// <summary>
        /// Redraws each layer that exists. FOVs.Draw receives true here, as in ClearFOVStyles,
        /// while ShowFOVs and RemoveFOV pass false.
        /// </summary>
        private static void doc_ViewChanged(object sender, System.EventArgs e)
        {
            if (Logger.isDebugEnabled)
            {
                Logger.log.Debug("doc_ViewChanged");
            }

            if (PhotoPositions != null)
            {
                PhotoPositions.Draw(); 
            }

            if (Measurements != null)
            {
                Measurements.Draw();
            }

            if (FOVs != null) 
            {
                FOVs.Draw(true); 
            }
        }

        /// <summary>
        /// Detaching before attaching keeps repeated calls from stacking handlers. It also moves
        /// them from the previously recorded document to the active one.
        /// </summary>
        internal static void UpdateEvents()
        {
            RemoveActiveViewEvents();
            SetupActiveViewEvents();
        }

        /// <summary>
        /// The per-document handlers are removed from the document they were added to, which after
        /// a switch is no longer the active one. Before any were added only QuitAborted is
        /// detached. Removing a null handler has no effect.
        /// </summary>
        private static void RemoveActiveViewEvents()
        {
            Autodesk.AutoCAD.ApplicationServices.Core.Application.QuitAborted -= ehAppQuitAbort;
            ehAppQuitAbort = null;

            Autodesk.AutoCAD.ApplicationServices.Document doc = eventsDoc;

            if (doc != null)
            {
                doc.CommandWillStart -= ehDocCmd;
                ehDocCmd = null;

                doc.ViewChanged -= ehViewChange;
                ehViewChange = null;

                doc.Editor.PointMonitor -= ehPointMonitor; 
                ehPointMonitor = null; 

                doc.CommandEnded -= ehDocCmdEnd;
                ehDocCmdEnd = null;
            }
        }

        #endregion

        #region Field of view
        /// <summary>
        /// The first call creates the FOV layer and reattaches the handlers so ViewChanged redraws
        /// it; later calls only draw. Nothing happens while the application is quitting.
        /// </summary>
        internal static void ShowFOVs()
        {
            if (Logger.isInfoEnabled)
            {
                Logger.log.Info("CustomLayers ShowFOVs Begin");
            }

            if (applicationQuitting)
            {
                if (Logger.isDebugEnabled)
                {
                    Logger.log.Debug("Canceling due to application quit");
                }
            }
            else
            {
                if (FOVs == null)
                {
                    if (Logger.isDebugEnabled)
                    {
                        Logger.log.Debug("FOVs must be created");
                    }
                    FOVs = new Orbit.CustomLayers.FOVs();
                    UpdateEvents();
                }

                FOVs.Draw(false);
            }
            if (Logger.isInfoEnabled)
            {
                Logger.log.Info("CustomLayers ShowFOVs End");
            }
        }

        /// <summary>
        /// Does nothing when no FOV layer exists. Otherwise ClearFOVs empties the layer but the
        /// object is kept and redrawn, so later ShowFOVs calls reuse it without calling
        /// UpdateEvents.
        /// </summary>
        internal static void ClearFOVStyles()
        {
            if (Logger.isInfoEnabled)
            {
                Logger.log.Info("CustomLayers ClearFOVStyles Begin");
            }
            if (FOVs != null)
            {
                FOVs.ClearFOVs();
                FOVs.Draw(true); 
            }
            if (Logger.isInfoEnabled)
            {
                Logger.log.Info("CustomLayers ClearFOVStyles End");
            }
        }

        /// <summary>
        /// windowNumber goes straight to FOVs.RemoveFOV. The layer object is kept and redrawn, and
        /// a missing layer is only logged.
        /// </summary>
        internal static void RemoveFOV(Int32 windowNumber)
        {
            if (Logger.isInfoEnabled)
            {
                Logger.log.Info("CustomLayers RemoveFOV Begin");
            }
            if (FOVs != null)
            {
                if (Logger.isDebugEnabled)
                {
                    Logger.log.Debug("FOVs will be deleted");
                }
                FOVs.RemoveFOV(windowNumber);
                FOVs.Draw(false);
            }
            else
            {
                if (Logger.isDebugEnabled)
                {
                    Logger.log.Debug("FOVs were not present");
                }
            }
            if (Logger.isInfoEnabled)
            {
                Logger.log.Info("CustomLayers RemoveFOV End");
            }
        }

        /// <summary>
        /// Also detaches all per-document handlers. PhotoPositions.Draw reattaches them in the
        /// coverage band, where the positions layer stays shown.
        /// </summary>
        internal static void RemoveFOVs()
        {
            if (Logger.isInfoEnabled)
            {
                Logger.log.Info("CustomLayers RemoveFOVLayer Begin");
            }
            if (FOVs != null)
            {
                if (Logger.isDebugEnabled)
                {
                    Logger.log.Debug("FOVs will be deleted");
                }
                // Unlike ClearFOVStyles, the object is dropped, so the next ShowFOVs builds a new
                // one and calls UpdateEvents again.
                FOVs.ClearFOVs();
                FOVs = null; 
            }
            else
            {
                if (Logger.isDebugEnabled)
                {
                    Logger.log.Debug("FOVs were not present");
                }
            }

            // Runs even when FOVs was already null. After this call the handlers for the positions
            // and measurements layers are detached too, until something calls UpdateEvents.
            RemoveActiveViewEvents();
            if (Logger.isInfoEnabled)
            {
                Logger.log.Info("CustomLayers RemoveFOVLayer End");
            }
        }
        #endregion 

        #region Photo Positions

        /// <summary>
        /// Toggles the positions layer. The first call creates and draws it and shows the black
        /// icon on the OPanoPos menu macro; the next call removes it and restores the normal icon.
        /// Icon changes are saved to the matching partial menu file and to the main file named by
        /// MENUNAME, then ReloadAllMenus makes AutoCAD display them.
        /// </summary>
        internal static void ShowPhotoPositions()
        {
            if (Logger.isInfoEnabled)
            {
                Logger.log.Info("CustomLayers ShowPhotoPositions Begin");
            }

            if (applicationQuitting)
            {
                if (Logger.isDebugEnabled)
                {
                    Logger.log.Debug("Canceling due to application quit");
                }
            }
            else
            {
                string applicationPathImages = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\icons\";
                string iconPath = (applicationPathImages + "OPanoPos.bmp").Replace(@"file:\", "");
                string blackIconPath = (applicationPathImages + "OPanoPos_black.bmp").Replace(@"file:\", "");

                string menuName = (string)(Autodesk.AutoCAD.ApplicationServices.Application.GetSystemVariable("MENUNAME"));
                menuName = menuName + ".cuix";


                CustomizationSection cs = new CustomizationSection(menuName);
                CustomizationSection csFOrbit = null;

                // The match is case-sensitive, and if several partial files match, the last one in
                // the list is used.
                foreach (String f in cs.PartialCuiFiles)
                {
                    if (f.Contains("orbit"))
                    {
                        csFOrbit = new CustomizationSection(f);
                    }
                }

                {
                    MenuMacro mm = csFOrbit.getMenuMacro("OPanoPos");

                    if (PhotoPositions == null)
                    {
                        if (Logger.isDebugEnabled)
                        {
                            Logger.log.Debug("PhotoPositions layer must be created");
                        }

                        PhotoPositions = new Orbit.CustomLayers.PhotoPositions();
                        UpdateEvents();

                        // The black icon is saved and the menus reloaded so it shows. The normal
                        // icon is then saved without a reload, so the files hold the normal icon
                        // while the toolbar keeps the black one until the next ReloadAllMenus,
                        // here in the remove branch or in the QNEW, OPEN and CLOSE teardown.
                        PhotoPositions.Draw();
                        mm.macro.SmallImage = blackIconPath;
                        csFOrbit.Save();
                        cs.Save();
                        Autodesk.AutoCAD.ApplicationServices.Application.ReloadAllMenus();
                        mm.macro.SmallImage = iconPath;
                        csFOrbit.Save();
                        cs.Save(); 
                    }
                    else
                    {
                        if (Logger.isDebugEnabled)
                        {
                            Logger.log.Debug("PhotoPositions layer is already in map");
                        }
                        RemovePositionsLayer();
                        mm.macro.SmallImage = iconPath;
                        csFOrbit.Save();
                        cs.Save();
                        Autodesk.AutoCAD.ApplicationServices.Application.ReloadAllMenus();
                    }
                }
            }
            if (Logger.isInfoEnabled)
            {
                Logger.log.Info("CustomLayers ShowPhotoPositions End");
            }
        }

        /// <summary>
        /// PhotoPositions ends up null in both branches, so a call with no layer only logs. Unlike
        /// RemoveFOVs, the event handlers stay attached, and FOV and measurement redraws continue.
        /// </summary>
        internal static void RemovePositionsLayer() 
        {
            if (Logger.isInfoEnabled)
            {
                Logger.log.Info("CustomLayers RemovePositionsLayer Begin");
            }
            if (PhotoPositions != null)
            {
                if (Logger.isDebugEnabled)
                {
                    Logger.log.Debug("Positions layer will be deleted");
                }
                PhotoPositions.ClearPhotoPositions();
            }
            else
            {
                if (Logger.isDebugEnabled)
                {
                    Logger.log.Debug("Positions layer was not present");
                }
            }
            PhotoPositions = null;
            if (Logger.isInfoEnabled)
            {
                Logger.log.Info("CustomLayers RemovePositionsLayer End");
            }
       }
        #endregion

        #region Measurements
       /// <summary>
       /// The first call creates the measurements layer and reattaches the handlers; every call
       /// then draws it. When quitting, even the begin and end log lines are skipped.
       /// </summary>
       internal static void ShowMeasurements()
       {
           if (applicationQuitting)
           {
               if (Logger.isDebugEnabled)
               {
                   Logger.log.Debug("Canceling due to application quit");
               }
           }
           else
           {
               if (Logger.isInfoEnabled)
               {
                   Logger.log.Info("CustomLayers ShowMeasurements Begin");
               }

               if (Measurements == null)
               {
                   if (Logger.isDebugEnabled)
                   {
                       Logger.log.Debug("Measurements must be created");
                   }

                   Measurements = new Orbit.CustomLayers.Measurements();
                   UpdateEvents();
               }

               Measurements.Draw();

               if (Logger.isInfoEnabled)
               {
                   Logger.log.Info("CustomLayers ShowMeasurements End");
               }
           }
       }

        /// <summary>
        /// Leaves the handlers alone. docManager_DocumentActivated and the doc_CommandWillStart
        /// teardown call it next to RemoveFOVs, which detaches them.
        /// </summary>
        internal static void RemoveMeasurementsLayer() 
        {
            if (Logger.isInfoEnabled)
            {
                Logger.log.Info("CustomLayers RemoveMeasurementsLayer Begin");
            }

            if (Measurements != null)
            {
                if (Logger.isDebugEnabled)
                {
                    Logger.log.Debug("Measurements layer will be deleted");
                }
                Measurements.ClearMeasurements();
                Measurements = null;
            }
            else
            {
                if (Logger.isDebugEnabled)
                {
                    Logger.log.Debug("Measurements were not present");
                }
            }
            if (Logger.isInfoEnabled)
            {
                Logger.log.Info("CustomLayers RemoveMeasurementsLayer End");
            }
       }

        #endregion


    }
    /// <summary>
    /// Rubber-band jig for a Line whose start point stays fixed while each sampled cursor point
    /// becomes its end point. Sampler stores the point, Update copies it onto the line, and Jig
    /// runs the drag.
    /// </summary>
    public class LineJigger : Autodesk.AutoCAD.EditorInput.EntityJig
    {
        /// <summary>
        /// Starts at the origin. A sample equal to the stored point returns NoChange, so AutoCAD
        /// skips Update for repeated positions.
        /// </summary>
        public Autodesk.AutoCAD.Geometry.Point3d mEndPoint = new Autodesk.AutoCAD.Geometry.Point3d();

        public LineJigger(Autodesk.AutoCAD.DatabaseServices.Line ent)
            : base(ent)
        {

        }

        protected override bool Update()
        {
            ((Autodesk.AutoCAD.DatabaseServices.Line)Entity).EndPoint = mEndPoint;
            return true;
        }

        protected override Autodesk.AutoCAD.EditorInput.SamplerStatus Sampler(Autodesk.AutoCAD.EditorInput.JigPrompts prompts)
        {
            // Points are taken relative to the line's start as base point. The flags accept an
            // empty response, end input on a blank, follow Ortho mode and use the base point's
            // elevation.
            Autodesk.AutoCAD.EditorInput.JigPromptPointOptions jigOpts = new Autodesk.AutoCAD.EditorInput.JigPromptPointOptions("\nRelease mouse to pick a direction");
            jigOpts.BasePoint = (Entity as Autodesk.AutoCAD.DatabaseServices.Line).StartPoint;
            jigOpts.UseBasePoint = true;
            jigOpts.UserInputControls = 
                Autodesk.AutoCAD.EditorInput.UserInputControls.GovernedByOrthoMode |
                Autodesk.AutoCAD.EditorInput.UserInputControls.NullResponseAccepted |
                Autodesk.AutoCAD.EditorInput.UserInputControls.Accept3dCoordinates |
                Autodesk.AutoCAD.EditorInput.UserInputControls.AnyBlankTerminatesInput |
                Autodesk.AutoCAD.EditorInput.UserInputControls.InitialBlankTerminatesInput |
                Autodesk.AutoCAD.EditorInput.UserInputControls.GovernedByUCSDetect |
                Autodesk.AutoCAD.EditorInput.UserInputControls.UseBasePointElevation;
            Autodesk.AutoCAD.EditorInput.PromptPointResult res =
                prompts.AcquirePoint(jigOpts);
            // Only Cancel is passed on; any other status falls through to the point comparison.
            if (res.Status == Autodesk.AutoCAD.EditorInput.PromptStatus.Cancel)
                return Autodesk.AutoCAD.EditorInput.SamplerStatus.Cancel;

            if (res.Value.Equals(mEndPoint))
                return Autodesk.AutoCAD.EditorInput.SamplerStatus.NoChange;
            else
                mEndPoint = res.Value;

            return Autodesk.AutoCAD.EditorInput.SamplerStatus.OK;
        }




        /// <summary>
        /// Builds a zero-length line at start, moves it by the current UCS matrix and lets the user
        /// drag its end. The line's Angle, in radians in its XY plane, is returned only when Drag
        /// reports Cancel. Any other status or any exception returns 0.
        /// </summary>
        public static double Jig(Autodesk.AutoCAD.Geometry.Point3d start)
        {
            double angle = 0;

            try
            {
                #region Task(Jig)
                Autodesk.AutoCAD.EditorInput.Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
                Autodesk.AutoCAD.ApplicationServices.Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

                using (doc.LockDocument())
                {
                    Autodesk.AutoCAD.DatabaseServices.Line line = new Autodesk.AutoCAD.DatabaseServices.Line(start, start);
                    // start is treated as a UCS point and transformed to world coordinates, so the
                    // jig's base point lines up with the user's coordinate system.
                    line.TransformBy(Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor.CurrentUserCoordinateSystem);

                    LineJigger jigger = new LineJigger(line);

                    Autodesk.AutoCAD.EditorInput.PromptResult res2 = ed.Drag(jigger);
                    if (res2.Status == Autodesk.AutoCAD.EditorInput.PromptStatus.Cancel)
                    {
                        Autodesk.AutoCAD.DatabaseServices.Line l = jigger.Entity as Autodesk.AutoCAD.DatabaseServices.Line;
                        angle = l.Angle; 
                    }
                    else
                    {
                        // The line is never added to a database, so it is disposed before
                        // returning 0.
                        line.Dispose();
                        return angle; 
                    }
                    return angle;
                }
                #endregion
            }
            catch
            {
                return angle; 
            }
        }
    }
}
