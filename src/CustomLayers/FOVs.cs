/*
 * Draws, as one transient graphic on the AutoCAD drawing, a field-of-view wedge, a heading pointer
 * and a numbered label for each panorama viewer that shows a photo. Draw polls every viewer and
 * rebuilds the cached shapes of those whose position, pan or field of view changed, or of all of
 * them when forced, then asks the transient manager to repaint. SubWorldDraw paints whatever the
 * panos cache holds. Shape sizes are set in screen pixels and turned into drawing units through
 * the static lngPerPix and latPerPix, which GetPoints refreshes from the current view, so
 * GetPoints has to run before GetPointer and GetPoint. RemoveFOV and ClearFOVs drop entries, and
 * ClearFOVs also erases the transient.
 */
using System;
using System.Collections.Generic;
using Orbit.Utils;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;

using Application = Autodesk.AutoCAD.ApplicationServices.Application;

using log4net;

namespace Orbit.CustomLayers
{
    class FOVs : Transient
    {
        /// <summary>
        /// Radii of the wedge's inner and outer arcs in screen pixels; GetPoints multiplies them by
        /// latPerPix, so the wedge keeps the same on-screen size at any zoom.
        /// </summary>
        private const double innerRadius = 7.0;
        private const double outerRadius = 31.0;
        /// <summary>
        /// Shared by all instances; Draw uses it to move photo coordinates into drawing coordinates
        /// when the two CRS values differ.
        /// </summary>
        private static CRS crs = new CRS();
        /// <summary>
        /// ClearFOVs sets this to false so that each RemoveFOV call skips its own repaint.
        /// </summary>
        private bool redraw = true;

        /// <summary>
        /// Cache keyed by the numeric viewer id. SubWorldDraw draws every entry, and Draw adds an
        /// entry only for a viewer that has a photo.
        /// </summary>
        private Dictionary<int, pTransientFOV> panos;

        /// <summary>
        /// Per-viewer cache: X, Y, Z, angle and fov hold the raw viewer values used for change
        /// detection, MapX/MapY/MapZ the drawing coordinates, p3dCol the closed wedge outline,
        /// pointer the two-point heading line and WindowID the label position.
        /// </summary>
        private class pTransientFOV
        {
            public int WinID;
            public double X;
            public double Y;
            public double Z;
            public double MapX;
            public double MapY;
            public double MapZ;
            public double angle;
            public double fov;
            public Point3dCollection p3dCol;
            public Point3dCollection pointer;
            public Point3d WindowID;
        }

        public FOVs()
        {
            if (Logger.isInfoEnabled) Logger.log.Info("FOVs Begin");
            try
            {
                TransientManager tm = TransientManager.CurrentTransientManager;

                panos = new Dictionary<int, pTransientFOV>();

                Transient.CapturedDrawable = this;
                // Registers in the main drawing mode with subdrawing mode 128 and an empty
                // viewport list; ChangeDocument repeats this same registration.
                tm.AddTransient(this, TransientDrawingMode.Main, 128, new IntegerCollection());
            }
            catch (Exception ex)
            {
                if (Logger.isErrorEnabled) Logger.log.Error("FOV drawing ERROR", ex);
            }
            if (Logger.isInfoEnabled) Logger.log.Info("FOVs End");
        }        
        
        internal void ChangeDocument()
        {
            try
            {
                // Takes the transient off the manager of the now-current document and puts it
                // back, then Draw(true) rebuilds every shape, since shape sizes depend on that
                // document's view. Any error is ignored.
                TransientManager.CurrentTransientManager.EraseTransient(this, new IntegerCollection());
                TransientManager.CurrentTransientManager.AddTransient(this, TransientDrawingMode.Main, 128, new IntegerCollection());
                Draw(true);
            }
            catch { }
        }

        internal void Draw(bool force)
        {
            if (Logger.isInfoEnabled) Logger.log.Info("FOV - Draw Begin");
            try
            {
                // While the panorama control is not ready, nothing is drawn and the cache is left
                // untouched.
                if (!Common.CheckPanoramaViability())
                {
                    if (Logger.isInfoEnabled) Logger.log.Info("The doclable window is sill loading");
                    return;
                }
                PanoWindow mod = Common.OrbitPanoControl;
                String[] viewerNames = mod.OrbitWebClient.GetPanorama().GetViewerIds();
                bool changes = false;
                foreach (string viewerID in viewerNames)
                {
                    if (Logger.isDebugEnabled) Logger.log.Debug("Viewer: " + viewerID);
                    // Viewer ids are numeric strings. A non-numeric id throws here, the pass ends
                    // in the catch below, and no repaint is requested.
                    int viewerIDint = Convert.ToInt32(viewerID);

                    PanoramaViewer pv = mod.OrbitWebClient.GetPanorama().GetViewer(viewerID);
                    if (pv.GetPhoto() != null)
                    {
                        double X = 0.0, Y = 0.0, angle = 0.0, fov = 0.0;
                        // A new entry starts with zero position, pan and fov, so the comparison
                        // below normally treats it as changed on its first pass.
                        if (!panos.ContainsKey(viewerIDint)) panos.Add(viewerIDint, new pTransientFOV());
                        X = panos[viewerIDint].X;
                        Y = panos[viewerIDint].Y;
                        angle = panos[viewerIDint].angle;
                        fov = panos[viewerIDint].fov;
                        // Z is not compared, so a change in photo height alone does not rebuild
                        // the shapes; force rebuilds every viewer regardless.
                        if (X != pv.GetPhoto().Location.x || Y != pv.GetPhoto().Location.y || angle != pv.GetPan() || fov != pv.GetFOV() || force)
                        {
                            if (Logger.isDebugEnabled) Logger.log.Debug("Viewer has changes");
                            changes = true;
                            double[] dCoords = new double[] { pv.GetPhoto().Location.x, pv.GetPhoto().Location.y, pv.GetPhoto().Location.z };
                            string oCRS = crs.GetCRS().ToString();
                            string wCRS = Orbit.Utils.Common.OrbitPanoControl.OrbitWebClient.GetCRS();
                            // Transforms only when the web client's CRS string differs from the
                            // local one and the local CRS number is not negative; otherwise the
                            // photo coordinates are used as they are.
                            if (wCRS != oCRS && Convert.ToInt32(oCRS) > -1)
                            {
                                dCoords = crs.TransformPointOtoA(dCoords);
                            }
                            panos[viewerIDint].WinID = viewerIDint;
                            // The untransformed values are cached, so the next comparison runs
                            // against exactly what the viewer reports.
                            panos[viewerIDint].X = pv.GetPhoto().Location.x;
                            panos[viewerIDint].Y = pv.GetPhoto().Location.y;
                            panos[viewerIDint].Z = pv.GetPhoto().Location.z;
                            panos[viewerIDint].MapX = dCoords[0];
                            panos[viewerIDint].MapY = dCoords[1];
                            panos[viewerIDint].MapZ = dCoords[2];
                            panos[viewerIDint].angle = pv.GetPan();
                            panos[viewerIDint].fov = pv.GetFOV();
                            // The shapes built before are disposed, as RemoveFOV does.
                            if (panos[viewerIDint].p3dCol != null) panos[viewerIDint].p3dCol.Dispose();
                            if (panos[viewerIDint].pointer != null) panos[viewerIDint].pointer.Dispose();
                            // GetPoints must come first because it refreshes lngPerPix and
                            // latPerPix, which GetPointer, GetPoint and the label offset below all
                            // read.
                            panos[viewerIDint].p3dCol = this.GetPoints(new Point2d(dCoords[0], dCoords[1]), pv.GetPan(), pv.GetFOV());
                            // The pointer runs from 21 to 36 pixels out along the pan direction,
                            // so it starts inside the 7 to 31 pixel wedge and reaches past its
                            // outer arc.
                            panos[viewerIDint].pointer = this.GetPointer(new Point2d(dCoords[0], dCoords[1]), 21, 36, panos[viewerIDint].angle);
                            panos[viewerIDint].WindowID = this.GetPoint(new Point2d(dCoords[0], dCoords[1]), (90 - pv.GetPan()) * 0.017453292519943295, 16.521739130434785);
                            // Shifts the label 5 pixels left and 5 pixels down from the point
                            // computed above.
                            panos[viewerIDint].WindowID = new Point3d(panos[viewerIDint].WindowID.X - lngPerPix * 5, panos[viewerIDint].WindowID.Y - latPerPix * 5, panos[viewerIDint].WindowID.Z);
                        }
                        else
                        {
                            if (Logger.isDebugEnabled) Logger.log.Debug("Viewer has not changed");
                        }
                    }
                }
                // Repaints only when some viewer changed; the screen refresh runs either way.
                if (changes) TransientManager.CurrentTransientManager.UpdateTransient(this, new IntegerCollection());
                Application.DocumentManager.MdiActiveDocument.Editor.UpdateScreen();
            }
            catch (Exception ex)
            {
                if (Logger.isErrorEnabled) Logger.log.Error("FOV drawing ERROR", ex);
            }
            if (Logger.isInfoEnabled) Logger.log.Info("FOV - Draw End");
        }

        internal void RemoveFOV(int windowNumber)
        {
            if (Logger.isInfoEnabled) Logger.log.Info("FOV - RemoveFOV Begin");
            // Unknown window numbers are ignored. Of the cached shapes, only the wedge outline is
            // disposed here.
            if (panos.ContainsKey(windowNumber))
            {
                panos[windowNumber].p3dCol.Dispose();
                panos[windowNumber].p3dCol = null;
                panos.Remove(windowNumber);
                if (redraw) TransientManager.CurrentTransientManager.UpdateTransient(this, new IntegerCollection());
            }
            if (Logger.isInfoEnabled) Logger.log.Info("FOV - RemoveFOV End");
        }

        internal void ClearFOVs()
        {
            if (Logger.isInfoEnabled) Logger.log.Info("FOVs - ClearFOVs Begin");
            if (panos != null)
            {
                // Only window numbers 1 to 4 are removed. Their individual repaints are
                // suppressed, and the transient is erased once afterwards.
                redraw = false;
                RemoveFOV(1);
                RemoveFOV(2);
                RemoveFOV(3);
                RemoveFOV(4);
                redraw = true;
            }
            // Any error from erasing is ignored.
            try { TransientManager.CurrentTransientManager.EraseTransient(this, new IntegerCollection()); }
            catch { }
            if (Logger.isInfoEnabled) Logger.log.Info("FOVs - ClearFOVs End");
        }

        /// <summary>
        /// Reads the current view. VIEWSIZE is the view height in drawing units and SCREENSIZE the
        /// view size in pixels, so the width is the height times the aspect ratio. Example:
        /// VIEWSIZE 100 centred at (500, 200) in a 1000 x 500 pixel view gives Y from 150 to 250
        /// and X from 400 to 600.
        /// </summary>
        private static void GetActualViewExtent(ref double XMin, ref double YMin,
     ref double XMax, ref double YMax, ref int largura, ref int altura)
        {
            double tam = Convert.ToDouble(Application.GetSystemVariable("VIEWSIZE"));

            Point3d ptoCent = (Point3d)Application.GetSystemVariable("VIEWCTR");
            Point2d scrSize = (Point2d)Application.GetSystemVariable("SCREENSIZE");

            YMin = ptoCent.Y - tam / 2;
            YMax = ptoCent.Y + tam / 2;

            tam = tam * scrSize.X / scrSize.Y;

            XMin = ptoCent.X - tam / 2;
            XMax = ptoCent.X + tam / 2;

            largura = (int)scrSize.X;
            altura = (int)scrSize.Y;
        }

        /// <summary>
        /// Drawing units per screen pixel, horizontally and vertically. This is static state set by
        /// GetPoints; with the example above both values are 0.2.
        /// </summary>
        private static double lngPerPix;
        private static double latPerPix;

        private Point3dCollection GetPoints(Point2d ptoRef, double angle, double width)
        {
            if (Logger.isInfoEnabled) Logger.log.Info("FOV - getPoints Begin");
            double XMin = 0;
            double YMin = 0;
            double XMax = 0;
            double YMax = 0;
            int largura = 0;
            int altura = 0;

            FOVs.GetActualViewExtent(ref XMin, ref YMin, ref XMax, ref YMax, ref largura, ref altura);
            FOVs.lngPerPix = Math.Abs((XMax - XMin) / largura);
            FOVs.latPerPix = Math.Abs((YMax - YMin) / altura);
            // 90 - angle turns the pan into a mathematical angle: pan 0 points along +Y and pan 90
            // along +X. Multiplying by 0.017453292519943295 below converts degrees to radians.
            double startAngle = 90 - angle;
            double start = -width / 2;
            double end = width / 2;

            Point3dCollection pts = new Point3dCollection();
            double x;
            double y;

            // Both arcs are sampled every 2.5 degrees. For a 60-degree fov, start is -30, end is
            // 30 and poly is 24, so the inner loop walks from 30 down to -30 and the outer loop
            // from -30 up to 30, 25 points each; the closing copy makes 51 points.
            int poly = System.Convert.ToInt32(Math.Floor((end - start) / 2.5));

            // Circle edge 1
            for (double ang = (start + poly * 2.5); ang >= start; ang = ang - 2.5)
            {
                // The inner arc is walked backwards so that, followed by the forward outer arc,
                // the points trace the wedge outline in one direction. Both coordinates scale by
                // latPerPix, so the arc stays round.
                x = ptoRef.X + latPerPix * innerRadius * Math.Cos((startAngle + ang) * 0.017453292519943295);
                y = ptoRef.Y + latPerPix * innerRadius * Math.Sin((startAngle + ang) * 0.017453292519943295);

                Point3d pto = new Point3d(x, y, 0);
                pts.Add(pto);
            }

            // Arc edge 2
            for (double i = start; i <= end; i = i + 2.5)
            {
                x = ptoRef.X + latPerPix * outerRadius * Math.Cos((startAngle + i) * 0.017453292519943295);
                y = ptoRef.Y + latPerPix * outerRadius * Math.Sin((startAngle + i) * 0.017453292519943295);

                Point3d pto = new Point3d(x, y, 0);
                pts.Add(pto);
            }
            // Repeats the first point so that the outline polyline drawn in SubWorldDraw closes.
            pts.Add(new Point3d(pts[0].X, pts[0].Y, pts[0].Z));
            if (Logger.isInfoEnabled) Logger.log.Info("FOV - getPoints End");
            return pts;
        }

        /// <summary>
        /// Returns the points at radius1 and radius2 pixels along the heading; if either call
        /// throws, whatever was added so far is returned.
        /// </summary>
        private Point3dCollection GetPointer(Point2d ptoRef, double radius1, double radius2, double angle)
        {
            if (Logger.isInfoEnabled) Logger.log.Info("GetPointer Begin");
            Point3dCollection pts = new Point3dCollection();
            try
            {
                pts.Add(GetPoint(ptoRef, ((90 - angle) * 0.017453292519943295), radius1));
                pts.Add(GetPoint(ptoRef, ((90 - angle) * 0.017453292519943295), radius2));
            }
            catch (Exception ex)
            {
                if (Logger.isErrorEnabled) Logger.log.Error("GetPointer", ex);
            }
            if (Logger.isInfoEnabled) Logger.log.Info("GetPointer End");
            return pts;
        }

        /// <summary>
        /// Returns the point r pixels from point in direction angle, given in radians, with Z set
        /// to zero.
        /// </summary>
        private Point3d GetPoint(Point2d point, double angle, double r)
        {
            return new Point3d(point.X + latPerPix * r * Math.Cos(angle), point.Y + lngPerPix * r * Math.Sin(angle), 0);
        }

        protected override int SubSetAttributes(DrawableTraits traits)
        {
            // Base traits in the configured FOV colour at transparency 75; SubWorldDraw sets its
            // traits again for each part.
            traits.FillType = FillType.FillAlways;
            traits.Sectionable = false;
            traits.TrueColor = new Autodesk.AutoCAD.Colors.EntityColor(Orbit.Utils.Config.fovR, Orbit.Utils.Config.fovG, Orbit.Utils.Config.fovB);
            traits.Transparency = new Autodesk.AutoCAD.Colors.Transparency(75);
            traits.Thickness = 1;
            return 0;
        }

        protected override void SubViewportDraw(ViewportDraw vd)
        {
        }

        protected override bool SubWorldDraw(WorldDraw wd)
        {
            // For each entry, draws a filled wedge, then its outline and the pointer unfilled,
            // then the viewer number in white at 10 pixels high. Each entry must already hold
            // p3dCol and pointer.
            foreach (KeyValuePair<int, pTransientFOV> p in panos)
            {
                wd.SubEntityTraits.TrueColor = new Autodesk.AutoCAD.Colors.EntityColor(Orbit.Utils.Config.fovR, Orbit.Utils.Config.fovG, Orbit.Utils.Config.fovB);
                wd.SubEntityTraits.FillType = FillType.FillAlways;
                wd.SubEntityTraits.Transparency = new Autodesk.AutoCAD.Colors.Transparency(75);
                wd.Geometry.Polygon(p.Value.p3dCol);

                wd.SubEntityTraits.TrueColor = new Autodesk.AutoCAD.Colors.EntityColor(Orbit.Utils.Config.fovR, Orbit.Utils.Config.fovG, Orbit.Utils.Config.fovB);
                wd.SubEntityTraits.FillType = FillType.FillNever;
                wd.SubEntityTraits.Transparency = new Autodesk.AutoCAD.Colors.Transparency(Autodesk.AutoCAD.Colors.TransparencyMethod.ByLayer);
                wd.Geometry.Polyline(p.Value.p3dCol, Vector3d.ZAxis, IntPtr.Zero);
                wd.Geometry.Polyline(p.Value.pointer, Vector3d.ZAxis, IntPtr.Zero);

                wd.SubEntityTraits.TrueColor = new Autodesk.AutoCAD.Colors.EntityColor(255, 255, 255);
                Autodesk.AutoCAD.GraphicsInterface.TextStyle textStyle = new Autodesk.AutoCAD.GraphicsInterface.TextStyle();
                textStyle.Font = new Autodesk.AutoCAD.GraphicsInterface.FontDescriptor("Arial", false, false, 0, 0);
                textStyle.TextSize = latPerPix * 10;
                wd.Geometry.Text(p.Value.WindowID, new Vector3d(0, 0, 1), new Vector3d(1, 0, 0), p.Value.WinID.ToString(), true, textStyle);
            }
            Application.DocumentManager.MdiActiveDocument.Editor.UpdateScreen();
            // Returning true marks the drawing as complete, so the empty SubViewportDraw adds
            // nothing.
            return true;
        }
    }
}
