using System;
using System.Windows.Forms;

// AutoCAD references
using acApp = Autodesk.AutoCAD.ApplicationServices.Application;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Point2d = Autodesk.AutoCAD.Geometry.Point2d;
using Point3d = Autodesk.AutoCAD.Geometry.Point3d;
using Vector2d = Autodesk.AutoCAD.Geometry.Vector2d;

namespace Orbit.Utils
{
    /// <summary>
    /// Drives a map pick: first the point, then the viewing direction, then opening or updating the
    /// panorama at that point.
    /// </summary>
    internal class MouseEvents
    {
        static CRS crs = new CRS();
        const int WM_LBUTTONUP = 0x0202;
        static PromptPointResult result;
        static string EPSG = "EPSG:";
        public static void iniciar()
        {
            // The button-up hook is attached before the prompt, and it detaches itself on the
            // first left-button release, or is detached when the pick ends without one.
            HookMouseUp();
            result = acApp.DocumentManager.MdiActiveDocument.Editor.GetPoint("\nClick on the map to select a panorama photo");
            if (result.Status != PromptStatus.OK)
            {
                UnhookMouseUp();
                return;
            }
     
            //Get initial point( mouse position)
            Point3d point = new Point3d(result.Value.X, result.Value.Y, 0);

            //Launch AutoCAD linejig to adjust the guideline of the panorama photo (center view position in the panorama dialog) and return a new angle
            double angle = LineJigger.Jig(point);
            UnhookMouseUp();
            // Only the converted bearing goes into Common.angle. SetNewAngle converts on its own,
            // so it must be passed the raw jig angle.
            Common.angle = changeAngle(angle);

            //Obtain the photos orbit id
            if (result.Status == PromptStatus.OK)
            {
                
               string[] vids = Common.OrbitPanoControl.OrbitWebClient.GetPanorama().GetViewerIds();

                //Obtain the CRS of the current publication in orbit, with this we can use the cordinates directly if we use the same
                if (crs.GetCRS() < 0)
                {
                    // A code of zero or below falls back to the publication's CRS string from the
                    // web client. A positive code is used as its bare number.
                    EPSG = Common.OrbitPanoControl.OrbitWebClient.GetCRS();
                }
                else if (crs.GetCRS() == 0)
                {
                    EPSG = Common.OrbitPanoControl.OrbitWebClient.GetCRS();
                }
                else 
                {
                    EPSG = crs.GetCRS().ToString();
                }
                //Check if it is a change in the viewer
                if (Common.NewPanoWindow)
                {

                    //If the panorama is new, the photo referenced will be the first in the publication
                    double[] transform = new double[3];
                    transform[0] = result.Value.X;
                    transform[1] = result.Value.Y;
                    transform[2] = result.Value.Z;

                    
                    string webclientCRS = Common.OrbitPanoControl.OrbitWebClient.GetCRS();
                    string epsg = crs.GetCRS().ToString();
                    // The point is reprojected only when the drawing's code is zero or above and
                    // differs as text from the web client's CRS. TransformPointAtoO's output is
                    // then passed as code 4326. Z is carried in the array but never used.
                    if (webclientCRS != epsg && Convert.ToInt32(epsg) > -1)
                    {
                        transform = crs.TransformPointAtoO(transform);
                        //Transform the point in the CRS of the publication
                        //Open the viewer coordinates
                        Common.OrbitPanoControl.OrbitWebClient.GetPanorama().OpenViewerAtXY(transform[0], transform[1], "4326", new Options());
                    }
                    else
                    {
                        //Open the viewer coordinates
                        Common.OrbitPanoControl.OrbitWebClient.GetPanorama().OpenViewerAtXY(result.Value.X, result.Value.Y, EPSG, new Options());
                    }
                   
                }
                else
                {
                    //In this case, no new panorama is launch, but is referencing the photo with a viewer id
                    //Trying to reference the first publication photo. The viewer id and photo id is 1 in this point
                    if(vids.Length == 0)
                    {
                        // No viewer is open, so a new one is opened even though the panel is not
                        // new.
                        double[] transform = new double[3];
                        transform[0] = result.Value.X;
                        transform[1] = result.Value.Y;
                        transform[2] = result.Value.Z;

                        
                        string webclientCRS = Common.OrbitPanoControl.OrbitWebClient.GetCRS();
                        string epsgCrs = crs.GetCRS().ToString();
                        // Same reprojection rule as for a new panel.
                        if (webclientCRS != epsgCrs && Convert.ToInt32(epsgCrs) > -1)
                        {
                            transform = crs.TransformPointAtoO(transform);
                            //Transform the point in the CRS of the publication
                            Common.OrbitPanoControl.OrbitWebClient.GetPanorama().OpenViewerAtXY(transform[0], transform[1], "4326", new Options());
                        }
                        else
                        {
                             Common.OrbitPanoControl.OrbitWebClient.GetPanorama().OpenViewerAtXY(result.Value.X, result.Value.Y, EPSG, new Options());
                        }

                    }
                    else
                    {
                        // Only this path applies the bearing; new viewers are opened with default
                        // Options.
                        SetNewAngle(result, angle, EPSG);
                    }

                
                    
                }

            }
            
        }

        /// <summary>
        /// One shared delegate instance is used for both subscribing and unsubscribing.
        /// </summary>
        static PreTranslateMessageEventHandler handler = null;

        public static void HookMouseUp()
        {

            if (handler == null)
            {
                handler = new PreTranslateMessageEventHandler(MouseUpHandler);
            }

            acApp.PreTranslateMessage += handler;

        }

        public static void UnhookMouseUp()
        {
            acApp.PreTranslateMessage -= handler;
        }
        private static void MouseUpHandler(object sender, PreTranslateMessageEventArgs e)
        {

            // Unhooking first means the handler acts once per HookMouseUp call. The two Ctrl+C
            // characters queued to the command line cancel whatever prompt is active when they
            // run.
            if (e.Message.message == WM_LBUTTONUP)
            {
                UnhookMouseUp();
                Document doc = acApp.DocumentManager.MdiActiveDocument;
                doc.SendStringToExecute("\x03\x03", false, true, false);

            }

        }
        /// <summary>
        /// Converts a radian angle measured counterclockwise from east into a bearing in degrees
        /// clockwise from north; 45/(π/4) equals 180/π. For example 0 gives 90, π/2 gives 0 and π
        /// gives 270. For input from 0 up to 2π, the result runs from 0 up to 360.
        /// </summary>
        public static double changeAngle( double angulo)
        {
                //Calculate the angle depending on the origin(east or north) and the sense (clockwise or counterclockwise) of the referenced system
                //(AUTOCAD or OrbitWebClient)
                //We yield the raw angle of AutoCAD linejig.
                double new_angle = ((45 * angulo) / (Math.PI / 4));

                if ((90 - new_angle) >= 0)
                    new_angle = 90 - new_angle;
                else
                    new_angle = 360 + (90 - new_angle);
           return new_angle;
        }


        public static void SetNewAngle( PromptPointResult result, double angulo,string EPSG)
        {
            var document = acApp.DocumentManager.MdiActiveDocument;
            var database = document.Database;

            using (Transaction transaction = database.TransactionManager.StartTransaction())    
            {
                double new_angle = changeAngle(angulo);
                double[] transform = new double[3];
                transform[0] = result.Value.X;
                transform[1] = result.Value.Y;
                transform[2] = result.Value.Z;

                string webclientCRS = Common.OrbitPanoControl.OrbitWebClient.GetCRS();
                string epsg = crs.GetCRS().ToString();
                int viewerIndex = 0;
                string[] viewerIds = Common.OrbitPanoControl.OrbitWebClient.GetPanorama().GetViewerIds();
                // Picks the viewer whose id is "1", the last one if the id repeats. With no such
                // id, index 0 is used, which is the first viewer. Callers get here only after
                // seeing at least one viewer id, but the list is fetched again here.
                int i = 0;
                foreach (string viewerId in viewerIds)
                {
                    if (viewerId == "1")
                    {
                        viewerIndex = i;
                    }
                    i++;
                }

                
                // Same reprojection rule as in iniciar. The pan is set after the photo load.
                if (webclientCRS != epsg && Convert.ToInt32(epsg) > -1)
                {
                    transform = crs.TransformPointAtoO(transform);
                    //Transform the point in the CRS of the publication
                    Common.OrbitPanoControl.OrbitWebClient.GetPanorama().GetViewer(viewerIds[viewerIndex]).LoadPhotoAtXY(transform[0], transform[1], "4326");
                }
                else
                {
                     Common.OrbitPanoControl.OrbitWebClient.GetPanorama().GetViewer(viewerIds[viewerIndex]).LoadPhotoAtXY(result.Value.X, result.Value.Y, EPSG);
                }
                //Rotate view depending on the angle .O
                Common.OrbitPanoControl.OrbitWebClient.GetPanorama().GetViewer(viewerIds[viewerIndex]).SetPan(new_angle);
            }
        }
    }
}
