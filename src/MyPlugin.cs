/*
 * Entry point that AutoCAD calls when the assembly loads and unloads. Initialize calls
 * Config.GetFovColor and, on release 19 or later, adds the assembly's folder to TRUSTEDPATHS. It
 * then subscribes a one-shot Idle handler that builds the command menu. The static l2p UI object
 * is shared with the layer code, replaced by newDoc and disposed on Terminate.
 */
#pragma warning disable 1591
using System;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;
using Orbit.Utils;

namespace Orbit
{
    public class MyPlugin : IExtensionApplication
    {
        private EventHandler eh;
        internal static AddLayer2PanoUI l2p = null;

        void IExtensionApplication.Initialize()
        {
            if (Orbit.Logger.isInfoEnabled)
            {
                Orbit.Logger.log.Info("Orbit Mobile Mapping initialization Begin");
            }
            Orbit.Utils.Config.GetFovColor(); 
            if (Autodesk.AutoCAD.ApplicationServices.Core.Application.Version.Major >= 19 &&
                Autodesk.AutoCAD.ApplicationServices.Core.Application.Version.Minor >= 0)
            {
                string path = Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("TRUSTEDPATHS") as string;
                string path2 = WindowsCommon.GetTypeSourcePath(GetType());
                // Both strings are wrapped in semicolons so only a whole entry matches. For
                // example, with path "C:\ab" and path2 "C:\a", ";C:\ab;" does not contain
                // ";C:\a;", so path2 is still appended.
                if ((";" + path + ";").IndexOf(";" + path2 + ";") < 0)
                {
                    // A separator is inserted only when the existing value is non-empty and lacks
                    // a trailing one. For example, "C:\x" plus path2 "C:\y" gives "C:\x;C:\y;".
                    Autodesk.AutoCAD.ApplicationServices.Core.Application.SetSystemVariable("TRUSTEDPATHS", (string.IsNullOrEmpty(path) || path.EndsWith(";") ? path : path + ";") + path2 + ";");
                }
            }

            eh = new EventHandler(Application_Idle);
            Autodesk.AutoCAD.ApplicationServices.Core.Application.Idle += eh;

            if (Orbit.Logger.isInfoEnabled)
            {
                Orbit.Logger.log.Info("Orbit Mobile Mapping initialization End");
            }
        }

        private void Application_Idle(object sender, EventArgs e)
        {
            // Detaching on the first idle call makes the menu build run once. eh is kept in a
            // field so the same delegate instance can be removed.
            Autodesk.AutoCAD.ApplicationServices.Core.Application.Idle -= eh;
            eh = null;
            Cui.BuildCui("MyCommands", "Orbit Mobile Mapping", "Orbit"); 
        }

        internal static void newDoc()
        {
            l2p.Dispose();
            l2p = null;
            Orbit.Utils.Common.orbitLayers.Clear(); 
            if (l2p == null)
            {
                l2p = new AddLayer2PanoUI(); 
            }
        }

        /// <summary>
        /// l2p is null when neither OPanoPos nor OLayer2Pano has run.
        /// </summary>
        void IExtensionApplication.Terminate()
        {
            if (l2p != null)
                l2p.Dispose();
            l2p = null;
        }
    }
}
