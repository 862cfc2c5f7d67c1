/*
 * Reads the current map's EPSG code and view scale, and converts point arrays between EPSG 4326
 * and the drawing's coordinate system. Both transform methods share a 4326 system created on first
 * use and a pair of cached transforms. The pair is rebuilt only when the map's SRS text differs
 * from the text stored at the last rebuild. A point comes back as a new array without transforming
 * when the drawing has no usable code. TransformPointOtoA also skips the transform when the web
 * client reports the same code as the drawing.
 */
using System;
using OSGeo.MapGuide;
using Autodesk.Gis.Map.Platform;



namespace Orbit
{
    public class CRS
    {
        /// <summary>
        /// Returns the EPSG code derived from the map's SRS WKT. It returns -1 when that text is
        /// null or empty, or when any step throws, because the bare catch swallows every exception.
        /// </summary>
        public int GetCRS()
        {
            int epsg = -1;
            try
            {
                var CrsMap = AcMapMap.GetCurrentMap();

                string mapSRS = CrsMap.GetMapSRS();

                if (!string.IsNullOrEmpty(mapSRS))
                {
                    var factory = new MgCoordinateSystemFactory();
                    factory.ConvertWktToCoordinateSystemCode(mapSRS);
                    epsg = factory.ConvertWktToEpsgCode(mapSRS);
                }
            }
            catch
            {
                epsg = -1;
            }

            return epsg;
        }
        /// <summary>
        /// Converts a point from EPSG 4326 into the drawing's coordinate system. src needs at least
        /// two elements, and dest always has src's length. For example, {4.9, 52.3} is transformed
        /// with z = 0, and the returned Z is dropped, giving a two-element result.
        /// </summary>
        public double[] TransformPointOtoA(double[] src)
        {
            // The code is compared as text with the web client's value, so a drawing code of 1234
            // matches only the string "1234", and -1 becomes "-1".
            string drawingCRS = GetCRS().ToString();
            string webclientCRS = Orbit.Utils.Common.OrbitPanoControl.OrbitWebClient.GetCRS();
            if (webclientCRS != drawingCRS)
            {
                // Parses the text back. -1 means GetCRS found no code or failed, so the point is
                // copied rather than transformed.
                if (Convert.ToInt32(drawingCRS) > -1)
                {
                    // The EPSG 4326 system is built once and then kept for both transform methods.
                    if (CRSOrbit == null)
                    {
                        CRSOrbit = coordSysFactory.Create(coordSysFactory.ConvertEpsgCodeToWkt(4326));
                    }

                    //The method refreshes the current transform only if the coordinate system of the map changes. 
                    if (MAPSRS != AcMapMap.GetCurrentMap().GetMapSRS())
                    {
                        // Looks up the drawing's system by the map's coordinate system id and
                        // rebuilds both directions together, so TransformPointAtoO can reuse them.
                        // MAPSRS is set last, so if a step here throws, the next call tries the
                        // rebuild again.
                        MgCoordinateSystemCatalog catalog = coordSysFactory.GetCatalog();
                        MgCoordinateSystemDictionary dict = catalog.GetCoordinateSystemDictionary();
                        var currentMapId = AcMapMap.GetCurrentMap().GetCoordinateSystemId();
                        MgCoordinateSystem drawingCoordinateSys = dict.GetCoordinateSystem(currentMapId);
                        CoordTransOtoA = coordSysFactory.GetTransform(CRSOrbit, drawingCoordinateSys);
                        CoordTransAtoO = coordSysFactory.GetTransform(drawingCoordinateSys, CRSOrbit);
                        MAPSRS = AcMapMap.GetCurrentMap().GetMapSRS();
                    }

                    double[] dest = new double[src.Length];
                    double z = 0;
                    if (src.Length >= 3)
                    {
                        z = src[2];
                    }
                    MgCoordinate cds = CoordTransOtoA.Transform(src[0], src[1], z);
                    dest[0] = cds.X;
                    dest[1] = cds.Y;
                    if (dest.Length > 2)
                    {
                        dest[2] = cds.Z;
                    }
                    return dest;
                }
                else
                {
                    // No drawing code, so the point is copied: the third element is kept if
                    // present, and any elements beyond it stay 0.
                    double[] dest = new double[src.Length];
                    double z = 0;
                    if (src.Length >= 3)
                    {
                        z = src[2];
                    }
                    dest[0] = src[0];
                    dest[1] = src[1];
                    if (dest.Length > 2)
                    {
                        dest[2] = z;
                    }
                    return dest;
                }
            }
            else
            {
                // The codes match, so only a copy is made. As in the branch above, elements past
                // the third are left at 0.
                double[] dest = new double[src.Length];
                double z = 0;
                if (src.Length >= 3)
                {
                    z = src[2];
                }
                dest[0] = src[0];
                dest[1] = src[1];
                if (dest.Length > 2)
                {
                    dest[2] = z;
                }
                return dest;
            }
        }

        /// <summary>
        /// Converts a drawing point into WGS84. Unlike TransformPointOtoA, it never skips the
        /// transform when the codes match; when the drawing has no code (-1), a copy of src is
        /// returned unchanged, as there.
        /// </summary>
        public double[] TransformPointAtoO(double[] src)
        {
            // Unlike the other direction, this checks only the drawing code. The early clone keeps
            // every element of src, including any beyond the third.
            if (GetCRS() < 0)
            {
                return (double[])src.Clone();
            }

            if (CRSOrbit == null)
            {
                CRSOrbit = coordSysFactory.Create(coordSysFactory.ConvertEpsgCodeToWkt(4326));
            }

            //The method refreshes the current transform only if the coordinate system of the map changes. 
            if (MAPSRS != AcMapMap.GetCurrentMap().GetMapSRS())
            {
                MgCoordinateSystemCatalog catalog = coordSysFactory.GetCatalog();
                MgCoordinateSystemDictionary dict = catalog.GetCoordinateSystemDictionary();
                var currentMapId = AcMapMap.GetCurrentMap().GetCoordinateSystemId();
                MgCoordinateSystem drawingCoordinateSys = dict.GetCoordinateSystem(currentMapId);
                CoordTransOtoA = coordSysFactory.GetTransform(CRSOrbit, drawingCoordinateSys);
                CoordTransAtoO = coordSysFactory.GetTransform(drawingCoordinateSys, CRSOrbit);
                MAPSRS = AcMapMap.GetCurrentMap().GetMapSRS();
            }

            double[] dest = new double[src.Length];
            double z = 0;
            if (src.Length >= 3)
            {
                z = src[2];
            }
            // Uses the drawing-to-4326 transform cached above. For a two-element src, z = 0 is
            // passed and the Z result is not returned.
            MgCoordinate cds = CoordTransAtoO.Transform(src[0], src[1], z);
            dest[0] = cds.X;
            dest[1] = cds.Y;
            if (dest.Length > 2)
            {
                dest[2] = cds.Z;
            }
            return dest;
        }


        /// <summary>
        /// Returns the current map's view scale, or 1 when reading it throws.
        /// </summary>
        public double GetScale()
        {
            double scale = 1;

            try
            {
                var CrsMap = AcMapMap.GetCurrentMap();
                scale = CrsMap.GetViewScale();
            }
            catch
            {
                scale = 1;
            }

            return scale;
        }


        /// <summary>
        /// One factory serves every lookup and transform creation for this instance.
        /// </summary>
        private MgCoordinateSystemFactory coordSysFactory = new MgCoordinateSystemFactory();
        /// <summary>
        /// Both transforms are null until the first transforming call and are replaced together
        /// whenever the map SRS text changes.
        /// </summary>
        private MgCoordinateSystemTransform CoordTransOtoA;
        private MgCoordinateSystemTransform CoordTransAtoO;
        /// <summary>
        /// Created on first use by either transform method and never rebuilt afterwards.
        /// </summary>
        private MgCoordinateSystem CRSOrbit;
        /// <summary>
        /// A WKT string does not equal this starting value, so the first transforming call builds
        /// the transforms.
        /// </summary>
        private string MAPSRS = "aa"; //Used to match with any other value when comparing

    }
}
