/*
 * Draws panorama photo positions or coverage tracks as an AutoCAD transient overlay over the
 * current view. Draw reads the view box from system variables and, when it has moved, picks a
 * branch by map scale: at 1500 or below it asks the panorama client for photo positions, between
 * 1500 and 50000 it asks once for coverage paths and then only redraws them, and beyond that it
 * removes the layer. Answers come back through SearchPhotoPositions and SearchCoverages, which
 * match the shared requestID, convert coordinates and fill positions or savedPaths.
 * SubSetAttributes and SubWorldDraw then style and render that state using the same scale bands.
 * The handlers detach themselves after each matched answer, so Draw attaches them again before
 * every request.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;

using Application = Autodesk.AutoCAD.ApplicationServices.Application;


namespace Orbit.CustomLayers
{
    /// <summary>
    /// Registered with the transient manager on construction; AutoCAD then calls the Drawable
    /// overrides at the end of the class whenever the transient is updated.
    /// </summary>
    internal class PhotoPositions : Transient
    {
        /// <summary>
        /// Static, so every instance shares it; it supplies the map scale, the map code compared
        /// with the server's, and the point transforms in both directions.
        /// </summary>
        private static CRS crs = new CRS();
        /// <summary>
        /// minX, minY, maxX and maxY hold the last view box for which a request was sent; they
        /// start at 0, so the first Draw normally finds the view changed. Only the two request
        /// branches write them, so in the redraw and out-of-limit branches each Draw call finds the
        /// view changed again.
        /// </summary>
        private double minX;
        private double minY;
        private double maxX;
        private double maxY;
        /// <summary>
        /// Drawing units per screen pixel, set by Draw and used by SubWorldDraw to give the circles
        /// a constant on-screen size of 4 pixels in radius.
        /// </summary>
        private double pixelSize = 1.0;
        /// <summary>
        /// Identifier of the outstanding search, or -1 when none is pending; one field serves both
        /// handlers, so a newer request of either kind makes an older answer no longer match.
        /// </summary>
        private int requestID = -1;
        /// <summary>
        /// Photo points from the latest successful photo position answer, drawn as circles in the
        /// lowest scale band.
        /// </summary>
        private List<pTransientPano> positions;
        /// <summary>
        /// Each inner list is one coverage path drawn as one polyline; SearchCoverages appends to
        /// it and Draw clears it when the view grows past the stored box.
        /// </summary>
        private List<List<pTransientPano>> savedPaths = new List<List<pTransientPano>>();

        /// <summary>
        /// One drawn point: X, Y and Z keep the coordinates as the server sent them, MapX, MapY and
        /// MapZ the same point after any transform to the map; PanoID is a photo id or a coverage
        /// label name.
        /// </summary>
        private class pTransientPano
        {
            public string PanoID;
            public double X;
            public double Y;
            public double Z;
            public double MapX;
            public double MapY;
            public double MapZ;
        }

        /// <summary>
        /// Creates an empty position list and adds itself as a Main mode transient; a failure is
        /// only logged, and construction still completes.
        /// </summary>
        public PhotoPositions()
        {
            if (Logger.isInfoEnabled) Logger.log.Info("PhotoPositions Begin");

            try
            {
                var tm = TransientManager.CurrentTransientManager;

                positions = new List<pTransientPano>();
                CapturedDrawable = this;
                tm.AddTransient(this, TransientDrawingMode.Main, 128, new IntegerCollection());
            }
            catch (Exception ex)
            {
                if (Logger.isErrorEnabled)
                    Logger.log.Error("PhotoPositions drawing ERROR", ex);
            }

            if (Logger.isInfoEnabled) Logger.log.Info("PhotoPositions End");
        }

        /// <summary>
        /// Erases and re-adds the transient through whatever CurrentTransientManager returns now,
        /// then calls Draw. Draw only sends a request if the view box differs from the stored one.
        /// Any exception is swallowed.
        /// </summary>
        internal void ChangeDocument()
        {
            try
            {
                TransientManager.CurrentTransientManager.EraseTransient(this, new IntegerCollection());
                TransientManager.CurrentTransientManager.AddTransient(this, TransientDrawingMode.Main, 128, new IntegerCollection());

                Draw();
            }
            catch
            {
                // Exception not needed
            }
        }

        /// <summary>
        /// Must run on the AutoCAD side, since it reads system variables and may show a message
        /// box; it only starts work when the view box differs from the stored one.
        /// </summary>
        internal void Draw()
        {
            if (Logger.isInfoEnabled) Logger.log.Info("PhotoPositions - Draw Begin");

            Point3d viewCenter = (Point3d)Application.GetSystemVariable("VIEWCTR");
            Point2d screenResolution = (Point2d)Application.GetSystemVariable("SCREENSIZE");
            double viewSize = (double)Application.GetSystemVariable("VIEWSIZE");

            // Width comes from the screen aspect ratio. Example: VIEWSIZE 200 on a 1600 x 800
            // screen gives a width of 400 and 0.25 units per pixel; with the view centre at (1000,
            // 500) the box is x 800 to 1200 and y 400 to 600.
            double viewWidth = viewSize * screenResolution.X / screenResolution.Y;
            pixelSize = viewSize / screenResolution.Y;

            double xmin = viewCenter.X - (viewWidth / 2.0);
            double ymin = viewCenter.Y - (viewSize / 2.0);
            double xmax = viewCenter.X + (viewWidth / 2.0);
            double ymax = viewCenter.Y + (viewSize / 2.0);

            // Exact comparison of doubles, so any pan or zoom, however small, counts as a change.
            if (minX != xmin || maxX != xmax || minY != ymin || maxY != ymax)
            {
                // View has changed
                if (Logger.isDebugEnabled) Logger.log.Debug("Map extent changed!");

                // Bands by scale: up to 1500 shows photo positions, above 1500 and below 50000
                // shows coverages, and 50000 or more, exactly 50000 included, goes to the final
                // else.
                double currentScale = crs.GetScale();
                // Coverage tracks stored for an area the view has left are dropped, so that the
                // coverage band searches the new area.
                if (xmin < minX || ymin < minY || xmax > maxX || ymax > maxY) savedPaths.Clear();

                if (currentScale <= 1500)
                {
                    // PhotoPositions view
                    if (!Utils.Common.CheckPanoramaViability())
                    {
                        if (Logger.isInfoEnabled)
                            Logger.log.Info("The doclable window is sill loading");
                        // Returning before the extents are stored leaves the old box in place, so
                        // the next Draw sees a change and tries again.
                        return;
                    }

                    // Positions
                    string posSRS = "EPSG:" + Utils.Common.OrbitPanoControl.OrbitWebClient.GetCRS();

                    // Add event handler
                    if (requestID == -1)
                    {
                        // The photo position handler detaches itself after each matched answer and
                        // requestID then goes back to -1, so attaching only in that state keeps it
                        // from being added twice while a request is pending.
                        Utils.Common.OrbitPanoControl.OrbitWebClient.GetPanorama().SearchPhotoPositionsEvents += this.SearchPhotoPositions;
                    }
                    // Removing before adding keeps repeated Draw calls from stacking a second
                    // coverage subscription.
                    Utils.Common.OrbitPanoControl.OrbitWebClient.GetPanorama().SearchCoveragesEvents -= this.SearchCoverages;
                    Utils.Common.OrbitPanoControl.OrbitWebClient.GetPanorama().SearchCoveragesEvents += this.SearchCoverages;

                    // do transformation if necessary
                    int mapSRS = crs.GetCRS();
                    // The map code is turned into text so it can be compared with the server's
                    // code string.
                    string posServerSRS = mapSRS.ToString();
                    string srcPosServerSRS = Utils.Common.OrbitPanoControl.OrbitWebClient.GetCRS();

                    minX = xmin;
                    minY = ymin;
                    double[] posMin = new double[2] { xmin, ymin };
                    maxX = xmax;
                    maxY = ymax;
                    double[] posMax = new double[2] { xmax, ymax };

                    // Corners are transformed only when the two codes differ and the map code is
                    // not negative; otherwise the view box is sent as it is.
                    if (srcPosServerSRS != posServerSRS && Convert.ToInt32(posServerSRS) > -1)
                    {
                        posMin = crs.TransformPointAtoO(posMin);
                        posMax = crs.TransformPointAtoO(posMax);
                    }

                    // The search below uses the possibly transformed corners but names the
                    // server's code in posSRS, and its returned identifier is what
                    // SearchPhotoPositions checks before handling an answer.
                    maxX = xmax;
                    maxY = ymax;
                    // Searching photo positions
                    requestID = Utils.Common.OrbitPanoControl.OrbitWebClient.GetPanorama()
                        .SearchPhotoPositions(posMin[0], posMin[1], posMax[0], posMax[1], posSRS);
                }
                else if (currentScale > 1500 && currentScale < 50000 && savedPaths.Count == 0)
                {
                    // Reached only when no coverage tracks are stored, which happens on first
                    // entry into the band or after Draw cleared them because the view grew past
                    // the stored box.
                    string[] projects = Utils.Common.OrbitPanoControl.OrbitWebClient.GetPanorama().GetProjectLabels();
                    
                    List<string> projectNames = projects.OfType<string>().ToList<string>();
                    // Fields of view belong to the photo position band, so they are removed before
                    // coverages are requested.
                    Utils.CustomLayers.RemoveFOVs();
                    Utils.CustomLayers.UpdateEvents();
                    
                    // PhotoCoverages view
                    if (!Utils.Common.CheckPanoramaViability())
                    {
                        if (Logger.isInfoEnabled)
                            Logger.log.Info("The doclable window is sill loading");
                        // Same early return as in the position band; the extents stay unchanged so
                        // that a later Draw retries.
                        return;
                    }

                    // Positions
                    string covSrcSRS = "EPSG:" + Utils.Common.OrbitPanoControl.OrbitWebClient.GetCRS();

                    // Add event handler
                    if (requestID == -1)
                    {
                        Utils.Common.OrbitPanoControl.OrbitWebClient.GetPanorama().SearchPhotoPositionsEvents += this.SearchPhotoPositions;
                    }
                    // The handlers are attached in the same way as in the position branch, so an
                    // answer of either kind can be received.
                    Utils.Common.OrbitPanoControl.OrbitWebClient.GetPanorama().SearchCoveragesEvents -= this.SearchCoverages;
                    Utils.Common.OrbitPanoControl.OrbitWebClient.GetPanorama().SearchCoveragesEvents += this.SearchCoverages;
                    

                    // do transformation if necessary
                    string covSRS = crs.GetCRS().ToString();
                    // Same code comparison as in the position branch, here deciding whether the
                    // coverage search box is transformed.
                    string covServerSRS = Utils.Common.OrbitPanoControl.OrbitWebClient.GetCRS();

                    minX = xmin;
                    minY = ymin;
                    double[] covMin = new double[2] { xmin, ymin };
                    maxX = xmax;
                    maxY = ymax;
                    double[] covMax = new double[2] { xmax, ymax };

                    // The first argument of the coverage search below is passed as null, and the
                    // box is given in the server's code covSrcSRS.
                    if (covServerSRS != covSRS && Convert.ToInt32(covSRS) > -1)
                    {
                        covMin = crs.TransformPointAtoO(covMin);
                        covMax = crs.TransformPointAtoO(covMax);
                    }

                    maxX = xmax;
                    maxY = ymax;
                    // Searching coverages
                    requestID = Utils.Common.OrbitPanoControl.OrbitWebClient.GetPanorama()
                            .SearchCoverages(null, covMin[0], covMin[1], covMax[0], covMax[1], covSrcSRS);
                }
                else if (currentScale > 1500 && currentScale < 50000 && savedPaths.Count != 0)
                {
                    // Coverages view - already drawn, redraw
                    DrawPositions();
                    Utils.CustomLayers.RemoveFOVs();
                    Utils.CustomLayers.UpdateEvents();
                    // No request is sent in this branch. Both handlers are detached and requestID
                    // is reset so that the next request branch attaches the photo position
                    // handler again.
                    Utils.Common.OrbitPanoControl.OrbitWebClient.GetPanorama().SearchCoveragesEvents -= this.SearchCoverages;
                    Utils.Common.OrbitPanoControl.OrbitWebClient.GetPanorama().SearchPhotoPositionsEvents -= this.SearchPhotoPositions;
                    requestID = -1;
                }
                else
                {
                    // Above the map limit scale, hide all nodes
                    Utils.CustomLayers.RemovePositionsLayer();
                    // A modal box is shown, and Draw waits until it is closed; because the stored
                    // extents are not updated here, a later view change in this band shows it
                    // again.
                    System.Windows.Forms.MessageBox.Show(
                        "Nothing is shown at this scale",
                        "Out of limits",
                        System.Windows.Forms.MessageBoxButtons.OK, 
                        System.Windows.Forms.MessageBoxIcon.Asterisk, 
                        System.Windows.Forms.MessageBoxDefaultButton.Button1);

                    if (Logger.isDebugEnabled) 
                        Logger.log.Debug("Map scale exceeds the maximum limit of 1:50000; value is: " + currentScale.ToString(CultureInfo.InvariantCulture));

                    Application.ReloadAllMenus();
                }
            }

            if (Logger.isInfoEnabled) Logger.log.Info("PhotoPositions - Draw End");
        }   

        /// <summary>
        /// Takes the transient off screen and empties the photo points; savedPaths is left as it
        /// is, and nothing is shown again until the transient is added again, for example by
        /// ChangeDocument.
        /// </summary>
        public void ClearPhotoPositions()
        {
            if (Logger.isInfoEnabled) Logger.log.Info("PhotoPositions - ClearPhotoPositions Begin");

            TransientManager.CurrentTransientManager.EraseTransient(this, new IntegerCollection());
            positions.Clear();

            if (Logger.isInfoEnabled) Logger.log.Info("PhotoPositions - ClearPhotoPositions End");
        }

        /// <summary>
        /// Changes no data; it makes the transient manager call SubSetAttributes and SubWorldDraw
        /// again and refreshes the editor screen, so the state at call time is what appears.
        /// </summary>
        private void DrawPositions()
        {
            if (Logger.isInfoEnabled) Logger.log.Info("DrawPositions Begin");

            // Redraw transient
            TransientManager.CurrentTransientManager.UpdateTransient(this, new IntegerCollection());
            Application.DocumentManager.MdiActiveDocument.Editor.UpdateScreen();

            if (Logger.isInfoEnabled) Logger.log.Info("DrawPositions End");
        }

        /// <summary>
        /// Handles a photo position answer: on a match it rebuilds positions from the server list,
        /// converting each point when needed, redraws and shows the fields of view.
        /// </summary>
        public void SearchPhotoPositions(OrbitWebClient owc, SearchPhotoPositionsEvent e)
        {
            if (Logger.isInfoEnabled) Logger.log.Info("SearchPhotoPositions Begin");

            // Ignore event if you are not the original requestor
            if (e.GetRequestIdentifier() == requestID)
            {
                try
                {
                    if (e.IsSuccess())
                    {
                        if (Logger.isDebugEnabled) Logger.log.Debug("Got a SearchPhotoPositions success event (request " + e.GetRequestIdentifier() + ")");

                        List<PanoramaPhoto> posList = e.GetList();

                        // A successful answer replaces the previous batch entirely; a failure
                        // below leaves the previous batch in place.
                        positions.Clear();

                        // Postion DrawableColor
                        string[] projectLabels = Utils.Common.OrbitPanoControl.OrbitWebClient.GetPanorama().GetProjectLabels();
                        // An empty label array throws here, which ends up in the catch below and
                        // shows the error box.
                        String posLabelColor = Utils.Common.OrbitPanoControl.OrbitWebClient.GetPanorama().GetProjectLabelColor(projectLabels[0]);

                        // Dictonary source -> (row)
                        var strDictionary = new Dictionary<string, List<PanoramaPhoto>>();
                        // Groups the photos by the text before the first slash of PhotoId, for
                        // example "abc/123" goes under "abc". A PhotoId with no slash makes
                        // IndexOf return -1 and Substring throw, which is handled by the catch.
                        foreach (PanoramaPhoto selection in posList)
                        {
                            int indexOfSlash = selection.PhotoId.IndexOf("/");
                            String source = selection.PhotoId.Substring(0, indexOfSlash);

                            if (!strDictionary.ContainsKey(source))
                            {
                                List<PanoramaPhoto> panoramaPhotoList = new List<PanoramaPhoto>();
                                strDictionary.Add(source, panoramaPhotoList);

                                List<PanoramaPhoto> list = strDictionary[source];
                                list.Add(selection);
                                strDictionary[source] = list;
                            }
                            else
                            {
                                List<PanoramaPhoto> list = strDictionary[source];
                                list.Add(selection);
                                strDictionary[source] = list;
                            }
                        }

                        if (Logger.isDebugEnabled)
                            Logger.log.Debug("Number of positions to draw: " + posList.Count);

                        // The document is locked and a transaction started around the loop, but
                        // the transaction is never committed; the loop only builds points in
                        // memory.
                        var doc = Application.DocumentManager.MdiActiveDocument;
                        var currDatabase = doc.Database;

                        using (DocumentLock docLock = doc.LockDocument())
                            using (Transaction transaction = currDatabase.TransactionManager.StartTransaction())
                        {
                            foreach (PanoramaPhoto pano in posList)
                            {
                                if (Logger.isDebugEnabled)
                                    Logger.log.Debug("Photo: " + pano.PhotoId);

                                // Position always from server
                                {
                                    // Transform coordinates into current SRS
                                    double[] pos = new double[3];
                                    // The raw server location goes into a 3-element array because
                                    // the transform works on that form, Z included.
                                    pos[0] = pano.Location.x;
                                    pos[1] = pano.Location.y;
                                    pos[2] = pano.Location.z;

                                    string posServerSRS = Utils.Common.OrbitPanoControl.OrbitWebClient.GetCRS();
                                    string posSRS = crs.GetCRS().ToString();

                                    // Same rule as in Draw: convert only when the codes differ and
                                    // the map code is not negative. Both codes are read again for
                                    // each photo.
                                    if (posServerSRS != posSRS && Convert.ToInt32(posSRS) > -1)
                                    {
                                        pos = crs.TransformPointOtoA(pos);
                                    }

                                    pTransientPano transPano = new pTransientPano();
                                    transPano.PanoID = pano.PhotoId;
                                    transPano.X = pano.Location.x;
                                    transPano.Y = pano.Location.y;
                                    transPano.Z = pano.Location.z;
                                    transPano.MapX = pos[0];
                                    transPano.MapY = pos[1];
                                    transPano.MapZ = pos[2];

                                    positions.Add(transPano);
                                }
                            }
                        }

                        if (Logger.isDebugEnabled)
                            Logger.log.Debug("Number of positions to draw: " + positions.Count);

                        // Positions
                        DrawPositions();

                        // FOVs
                        Utils.CustomLayers.ShowFOVs();
                    }
                    else // Notify if failed
                    {
                        // A failed answer is only logged; no message box is shown and the points
                        // already drawn stay on screen.
                        if (Logger.isInfoEnabled) Logger.log.Info("Got a SearchPhotoPositions failure event (request " + e.GetRequestIdentifier() + ")");
                        if (Logger.isDebugEnabled) Logger.log.Debug("Fault: " + e.GetFault());
                    }
                }
                catch (Exception ex)
                {
                    if (Logger.isErrorEnabled) Logger.log.Error("SearchPhotoPositions", ex);
                    System.Windows.Forms.MessageBox.Show(Utils.Common.AcadWindow, "ERROR " + ErrorCodes.PHOTOPOSITIONS_POSITIONS_GENERATION_ERROR + ": " + ex.Message,
                        "Orbit Mobile Mapping", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                }
                finally
                {
                    // Runs for every matched answer, whether it succeeded, failed or threw, so
                    // exactly one answer is handled per request; answers that did not match leave
                    // the handler attached.
                    Utils.Common.OrbitPanoControl.OrbitWebClient.GetPanorama().SearchPhotoPositionsEvents -= this.SearchPhotoPositions;
                    requestID = -1;
                }
            }

            if (Logger.isInfoEnabled) Logger.log.Info("SearchPhotoPositions End");
        }

        /// <summary>
        /// Handles a coverage answer: on a match it turns every path of every coverage into one
        /// list of converted points, appends it to savedPaths and redraws.
        /// </summary>
        public void SearchCoverages(OrbitWebClient owc, SearchCoveragesEvent e)
        {
            if (Logger.isInfoEnabled) Logger.log.Info("SearchPhotoPositions Begin");

            // Ignore event if you are not the original requestor
            if (e.GetRequestIdentifier() == requestID)
            {
                try
                {
                    if (e.IsSuccess())
                    {
                        if (Logger.isDebugEnabled) Logger.log.Debug("Got a SearchPhotoPositions success event (request " + e.GetRequestIdentifier() + ")");

                        List<PanoramaCoverage> posList = e.GetList();

                        // Clearing the photo points keeps circles from an earlier position answer
                        // out of the data; savedPaths is added to here, not cleared.
                        positions.Clear();

                        if (Logger.isDebugEnabled)
                            Logger.log.Debug("Number of positions to draw: " + posList.Count);

                        var doc = Application.DocumentManager.MdiActiveDocument;
                        var currDatabase = doc.Database;

                        using (DocumentLock docLock = doc.LockDocument())
                        using (Transaction transaction = currDatabase.TransactionManager.StartTransaction())
                        {
                            // A coverage can hold several paths, and each path becomes its own
                            // polyline.
                            foreach (PanoramaCoverage pano in posList)
                            {
                                if (Logger.isDebugEnabled)
                                    Logger.log.Debug("Coverage: " + pano.ToString());

                                List<List<Coordinate>> paths = pano.Paths;
                                
                                foreach (List<Coordinate> path in paths)
                                {
                                    // New road - path
                                    List<pTransientPano> newLine = new List<pTransientPano>();

                                    foreach (Coordinate co in path)
                                    {
                                        // Position always from server
                                        // Transform coordinates into current SRS
                                        double[] coord = new double[3];
                                        coord[0] = co.x;
                                        coord[1] = co.y;
                                        coord[2] = co.z;

                                        string coverageSRSServer = Utils.Common.OrbitPanoControl.OrbitWebClient.GetCRS();
                                        string coverageSRS = crs.GetCRS().ToString();

                                        if (coverageSRSServer != coverageSRS && Convert.ToInt32(coverageSRS) > -1)
                                        {
                                            coord = crs.TransformPointOtoA(coord);
                                        }

                                        pTransientPano transPano = new pTransientPano();
                                        // For coverage points PanoID carries the coverage label
                                        // name rather than a photo id.
                                        transPano.PanoID = pano.LabelName;
                                        transPano.X = co.x;
                                        transPano.Y = co.y;
                                        transPano.Z = co.z;
                                        transPano.MapX = coord[0];
                                        transPano.MapY = coord[1];
                                        transPano.MapZ = coord[2];

                                        newLine.Add(transPano);
                                    }

                                    // Draw sends no further coverage search and only redraws
                                    // what was stored until the view leaves the searched area.
                                    savedPaths.Add(newLine);
                                }
                            }
                        }

                        if (Logger.isDebugEnabled)
                            Logger.log.Debug("Number of positions to draw: " + positions.Count);

                        // Positions
                        DrawPositions();
                    }
                    else // Notify if failed
                    {
                        if (Logger.isInfoEnabled) Logger.log.Info("Got a SearchPhotoPositions failure event (request " + e.GetRequestIdentifier() + ")");
                        if (Logger.isDebugEnabled) Logger.log.Debug("Fault: " + e.GetFault());
                    }
                }
                catch (Exception ex)
                {
                    if (Logger.isErrorEnabled) Logger.log.Error("SearchPhotoPositions", ex);
                    System.Windows.Forms.MessageBox.Show(Utils.Common.AcadWindow, "ERROR " + ErrorCodes.PHOTOPOSITIONS_POSITIONS_GENERATION_ERROR + ": " + ex.Message,
                        "Orbit Mobile Mapping", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                }
                finally
                {
                    // Resetting requestID here also affects SearchPhotoPositions, since both share
                    // the field. A photo position response arriving after this no longer matches,
                    // and its handler is detached too, as the next request branch attaches it again.
                    Utils.Common.OrbitPanoControl.OrbitWebClient.GetPanorama().SearchCoveragesEvents -= this.SearchCoverages;
                    Utils.Common.OrbitPanoControl.OrbitWebClient.GetPanorama().SearchPhotoPositionsEvents -= this.SearchPhotoPositions;
                    requestID = -1;
                }
            }

            if (Logger.isInfoEnabled) Logger.log.Info("SearchPhotoCoverages End");
        }

        #region Overrides of Drawable

        /// <summary>
        /// Turns on the display of line weights in the database under a document lock on every
        /// call, then sets fill, colour and, for the coverage band, weight and transparency; at
        /// 50000 or more the traits are left as they are. Returns 0.
        /// </summary>
        protected override int SubSetAttributes(DrawableTraits traits)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            using (DocumentLock dm = doc.LockDocument())
            {
                // Set line weights to width
                db.LineWeightDisplay = true;
            }

            double currentScale = crs.GetScale();

            if (currentScale <= 1500)
            {
                // Panoramas
                traits.FillType = FillType.FillAlways;
                traits.Sectionable = false;
                // The colour comes from the configured RGB values and is the same in both bands.
                traits.TrueColor = new EntityColor(Utils.Config.fovR,
                                                   Utils.Config.fovG,
                                                   Utils.Config.fovB);
            }
            else if (currentScale > 1500 && currentScale < 50000)
            {
                // Polylines
                traits.FillType = FillType.FillAlways;
                traits.Sectionable = false;
                // A line weight of 0.80 mm makes the coverage tracks stand out; the transparency
                // uses an alpha of 125 on the 0 to 255 scale.
                traits.LineWeight = LineWeight.LineWeight080;
                traits.TrueColor = new EntityColor(Utils.Config.fovR,
                                                   Utils.Config.fovG,
                                                   Utils.Config.fovB);
                traits.Transparency = new Transparency(125);
            }

            return 0;
        }

        protected override void SubViewportDraw(ViewportDraw vd)
        {
            
        }

        /// <summary>
        /// Reads the scale again on each call, so the band chosen here matches the styling chosen
        /// in SubSetAttributes for the same pass.
        /// </summary>
        protected override bool SubWorldDraw(WorldDraw wd)
        {
            double currentScale = crs.GetScale();

            if (currentScale <= 1500 ) // PhotoPositions
            {
                // Foreach position draw a circle
                foreach (pTransientPano p in positions)
                {
                    Point3d posPoint = new Point3d(p.MapX, p.MapY, p.MapZ);
                    // The radius is 4 screen pixels, using the pixelSize from the last Draw.
                    // Example: at 0.25 units per pixel a circle has a radius of 1 unit.
                    wd.Geometry.Circle(posPoint, pixelSize * 4, Vector3d.ZAxis);
                }

                Application.DocumentManager.MdiActiveDocument.Editor.UpdateScreen();

                return true;
            }
            else if (currentScale > 1500 && currentScale < 50000) // Coveragess
            {
                // Foreach path draw a polyline
                foreach (List<pTransientPano> path in savedPaths)
                {
                    // Each path gets its own point collection, so separate paths are never joined
                    // into one line.
                    Point3dCollection posCollection = new Point3dCollection();

                    foreach (pTransientPano p in path)
                    {
                        Point3d posPoint = new Point3d(p.MapX, p.MapY, p.MapZ);
                        posCollection.Add(posPoint);
                    }

                    wd.Geometry.Polyline(posCollection, Vector3d.ZAxis, new IntPtr());
                }

                Application.DocumentManager.MdiActiveDocument.Editor.UpdateScreen();

                return true;
            }

            // At 50000 or more nothing is drawn, and true is still returned.
            return true;
        }

        #endregion
    }
}
