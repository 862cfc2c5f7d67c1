/*
 * Shows one measurement from the panorama viewer as a yellow transient graphic on the AutoCAD
 * drawing: a small filled circle for a point, a polyline for a line, or a filled and outlined
 * polygon for an area. SetMeasurement converts the incoming coordinates to drawing coordinates,
 * stores them with a GeometryType and calls Draw, which asks the transient manager to repaint.
 * SubWorldDraw then picks the shape from GeometryType. ClearMeasurements erases the transient and
 * sets Measurement to null, after which Draw only refreshes the screen.
 */
using System;
using System.Linq;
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
    class Measurements : Transient
    {
        /// <summary>
        /// Shared by all instances; converts measurement coordinates when the web client's CRS
        /// differs from the local one.
        /// </summary>
        private static CRS crs = new CRS();
        /// <summary>
        /// Yellow; SubWorldDraw uses it for every shape.
        /// </summary>
        private Autodesk.AutoCAD.Colors.EntityColor Color = new Autodesk.AutoCAD.Colors.EntityColor(255, 255, 0);

        public enum GeomType { UNKNOWN, POINT, LINE, AREA };

        /// <summary>
        /// Set by SetMeasurement. UNKNOWN falls through to the line branch of SubWorldDraw.
        /// </summary>
        public GeomType GeometryType { get; internal set; }

        /// <summary>
        /// Points in drawing coordinates; for AREA, the last point repeats the first.
        /// </summary>
        public Autodesk.AutoCAD.Geometry.Point3dCollection Measurement { get; internal set; }

        internal Measurements()
        {
            if (Logger.isInfoEnabled) Logger.log.Info("Measurements Begin");
            try
            {
                TransientManager tm = TransientManager.CurrentTransientManager;
                Measurement = new Autodesk.AutoCAD.Geometry.Point3dCollection();
                Transient.CapturedDrawable = this;
                // Uses the same registration as ChangeDocument: main drawing mode, subdrawing mode
                // 128 and an empty viewport list.
                tm.AddTransient(
                    this, TransientDrawingMode.Main,
                    128, new IntegerCollection()
                );
            }
            catch (Exception ex)
            {
                if (Logger.isErrorEnabled) Logger.log.Error("Measurements drawing ERROR", ex);
            }
            if (Logger.isInfoEnabled) Logger.log.Info("Measurements End");
        }

        internal void ChangeDocument()
        {
            try
            {
                // Moves the transient to the manager of the now-current document. The stored
                // points are kept, no repaint is requested here, and any error is ignored.
                TransientManager.CurrentTransientManager.EraseTransient(this, new IntegerCollection());
                TransientManager.CurrentTransientManager.AddTransient(this, TransientDrawingMode.Main, 128, new IntegerCollection());
            }
            catch { }
        }

        internal void Draw()
        {
            if (Logger.isInfoEnabled) Logger.log.Info("Measurements - Draw Begin");
            // Draw does not rebuild anything; it only requests a repaint of the stored points. It
            // skips that while the panorama control is not ready or after ClearMeasurements has
            // set Measurement to null, but it refreshes the screen in every case.
            if (!Common.CheckPanoramaViability())
            {
                if (Logger.isInfoEnabled) Logger.log.Info("The doclable window is sill loading");
            }
            else if (Measurement == null)
            {
                if (Logger.isDebugEnabled) Logger.log.Debug("Measurement was not set, exitting");
            }
            else
            {
                TransientManager.CurrentTransientManager.UpdateTransient(this, new IntegerCollection());
            }
            Application.DocumentManager.MdiActiveDocument.Editor.UpdateScreen();
            if (Logger.isInfoEnabled) Logger.log.Info("Measurements - Draw End");
        }

        public void ClearMeasurements()
        {
            if (Logger.isInfoEnabled) Logger.log.Info("Measurements - ClearMeasurements Begin");
            // The transient is erased before the collection is disposed, and Measurement is null
            // afterwards, so Draw no longer requests a repaint.
            TransientManager.CurrentTransientManager.EraseTransient(this, new IntegerCollection());
            Measurement.Dispose();
            Measurement = null;
            Application.DocumentManager.MdiActiveDocument.Editor.UpdateScreen();
            if (Logger.isInfoEnabled) Logger.log.Info("Measurements - ClearMeasurements End");
        }

        /// <summary>
        /// Replaces the stored geometry, and the order of checks decides the type. An "areaXYZ"
        /// property with at least three coordinates makes an area. Otherwise a single coordinate
        /// makes a point, and otherwise two or more coordinates make a line. Fewer than two, or a
        /// null list, leaves the type UNKNOWN with an empty collection. Ends by calling Draw.
        /// </summary>
        public void SetMeasurement(MeasureProperties properties)
        {
            if (Logger.isInfoEnabled) Logger.log.Info("Measurements - SetMeasurement Begin");
            Measurement.Clear();
            GeometryType = GeomType.UNKNOWN;
            var coords = properties.GetCoordinates();
            // One buffer serves every point; when a transform runs, dCoords is replaced by the
            // returned array.
            double[] dCoords = new double[3];
            if (properties.GetProperties().ContainsKey("areaXYZ") && coords != null && coords.Count > 2)
            {
                if (Logger.isDebugEnabled) Logger.log.Debug("Areal measurement");
                GeometryType = GeomType.AREA;
                foreach (Coordinate p in coords)
                {
                    dCoords[0] = p.x;
                    dCoords[1] = p.y;
                    dCoords[2] = p.z;
                    // The CRS pair is read again for each coordinate. The transform runs only when
                    // the strings differ and the local CRS number is not negative.
                    string wCRS = Orbit.Utils.Common.OrbitPanoControl.OrbitWebClient.GetCRS();
                    string oCRS = crs.GetCRS().ToString();
                    if (wCRS != oCRS && Convert.ToInt32(oCRS) > -1)
                    {
                        dCoords = crs.TransformPointOtoA(dCoords);
                    }
                    Measurement.Add(new Autodesk.AutoCAD.Geometry.Point3d(dCoords[0], dCoords[1], dCoords[2]));
                }
                // Adds a closing copy of the first point so the outline polyline ends where it
                // began; an area built from three coordinates holds four points.
                Measurement.Add(new Autodesk.AutoCAD.Geometry.Point3d(Measurement[0].X, Measurement[0].Y, Measurement[0].Z));
            }
            else if (properties.GetCoordinate() != null)
            {
                if (Logger.isDebugEnabled) Logger.log.Debug("Point measurement");
                GeometryType = GeomType.POINT;
                properties.GetCoordinate();
                dCoords[0] = properties.GetCoordinate().x;
                dCoords[1] = properties.GetCoordinate().y;
                dCoords[2] = properties.GetCoordinate().z;
                // Same conversion rule as the area branch, applied to the single coordinate.
                string wCRS = Orbit.Utils.Common.OrbitPanoControl.OrbitWebClient.GetCRS();
                string oCRS = crs.GetCRS().ToString();
                if (wCRS != oCRS && Convert.ToInt32(oCRS) > -1)
                {
                    dCoords = crs.TransformPointOtoA(dCoords);
                }
                Measurement.Add(new Autodesk.AutoCAD.Geometry.Point3d(dCoords[0], dCoords[1], dCoords[2]));
            }
            else
            {
                if (Logger.isDebugEnabled) Logger.log.Debug("Linear measurement");
                if (coords == null && Logger.isDebugEnabled) Logger.log.Debug("Coordinates are null!");
                // With fewer than two coordinates, the type stays UNKNOWN and the collection stays
                // empty, but Draw still runs.
                if (coords == null || coords.Count < 2)
                {
                    if (Logger.isDebugEnabled) Logger.log.Debug("Number of coordinates less than 2!");
                }
                else
                {
                    GeometryType = GeomType.LINE;
                    foreach (Coordinate p in coords)
                    {
                        dCoords[0] = p.x;
                        dCoords[1] = p.y;
                        dCoords[2] = p.z;
                        // Each line vertex is converted under the same rule as area vertices, and
                        // no closing point is added.
                        string wCRS = Orbit.Utils.Common.OrbitPanoControl.OrbitWebClient.GetCRS();
                        string oCRS = crs.GetCRS().ToString();
                        if (wCRS != oCRS && Convert.ToInt32(oCRS) > -1)
                        {
                            dCoords = crs.TransformPointOtoA(dCoords);
                        }
                        Measurement.Add(new Autodesk.AutoCAD.Geometry.Point3d(dCoords[0], dCoords[1], dCoords[2]));
                    }
                }
            }
            Draw();
            if (Logger.isInfoEnabled) Logger.log.Info("Measurements - SetMeasurement End");
        }

        protected override int SubSetAttributes(DrawableTraits traits)
        {
            traits.Sectionable = false;
            // Base colour matches the Color field; SubWorldDraw sets its own traits for each
            // shape.
            traits.TrueColor = new Autodesk.AutoCAD.Colors.EntityColor(255, 255, 0);// yellow
            return 0;
        }

        protected override void SubViewportDraw(ViewportDraw vd)
        {
        }

        protected override bool SubWorldDraw(WorldDraw wd)
        {

            // Save Current Graphics State
            Autodesk.AutoCAD.Colors.EntityColor existingColor = wd.SubEntityTraits.TrueColor;
            // Line weight is saved too, though only colour, fill and transparency change below.
            LineWeight existingLineWeight = wd.SubEntityTraits.LineWeight;
            Autodesk.AutoCAD.Colors.Transparency existingTransparency = wd.SubEntityTraits.Transparency;
            FillType fType = wd.SubEntityTraits.FillType;

            // Draw
            wd.SubEntityTraits.TrueColor = Color;
            switch (GeometryType)
            {
                case GeomType.POINT:
                    // The circle radius is 4 pixels in drawing units, taken as VIEWSIZE divided by
                    // the view's pixel height. Example: VIEWSIZE 50 on a 500-pixel-high view gives
                    // 0.1 per pixel and a radius of 0.4. Only the first point is used.
                    Point2d scrSize = (Point2d)Application.GetSystemVariable("SCREENSIZE");
                    Double tam = (Double)Application.GetSystemVariable("VIEWSIZE");
                    double pixelSize = tam / scrSize.Y;
                    wd.SubEntityTraits.FillType = FillType.FillAlways;
                    wd.SubEntityTraits.Transparency = new Autodesk.AutoCAD.Colors.Transparency(75);
                    wd.Geometry.Circle(Measurement[0], pixelSize * 4, Autodesk.AutoCAD.Geometry.Vector3d.ZAxis);
                    break;
                case GeomType.AREA:
                    // Drawn in two passes: a translucent fill first, then an unfilled polyline at
                    // layer transparency along the closed point list.
                    wd.SubEntityTraits.FillType = FillType.FillAlways;
                    wd.SubEntityTraits.Transparency = new Autodesk.AutoCAD.Colors.Transparency(75);
                    wd.Geometry.Polygon(Measurement);
                    wd.SubEntityTraits.FillType = FillType.FillNever;
                    wd.SubEntityTraits.Transparency = new Autodesk.AutoCAD.Colors.Transparency(Autodesk.AutoCAD.Colors.TransparencyMethod.ByLayer);
                    wd.Geometry.Polyline(Measurement, Autodesk.AutoCAD.Geometry.Vector3d.ZAxis, System.IntPtr.Zero);
                    break;
                case GeomType.LINE:
                // UNKNOWN also lands here and draws a polyline of whatever points are stored,
                // which is none after a measurement with too few coordinates.
                default:
                    wd.SubEntityTraits.FillType = FillType.FillNever;
                    wd.SubEntityTraits.Transparency = new Autodesk.AutoCAD.Colors.Transparency(Autodesk.AutoCAD.Colors.TransparencyMethod.ByLayer);
                    wd.Geometry.Polyline(Measurement, Autodesk.AutoCAD.Geometry.Vector3d.ZAxis, System.IntPtr.Zero);
                    break;
            }

            // Restore Original Graphics State
            wd.SubEntityTraits.TrueColor = existingColor;
            // Restoring the saved traits keeps these settings from carrying over into later
            // drawing through the same WorldDraw.
            wd.SubEntityTraits.LineWeight = existingLineWeight;
            wd.SubEntityTraits.Transparency = existingTransparency;
            wd.SubEntityTraits.FillType = fType;

            Application.DocumentManager.MdiActiveDocument.Editor.UpdateScreen();
            // Returning true marks the drawing as complete, so the empty SubViewportDraw adds
            // nothing.
            return true;
        }
    }
}
