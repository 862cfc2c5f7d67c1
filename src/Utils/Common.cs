/*
 * Holds the plugin's shared static state: the main AutoCAD window wrapped as an IWin32Window so it
 * can own message boxes, the single PanoWindow, the last view angle from the map pick, and a
 * per-layer polygon flag map. The static constructor wraps the main window handle on first use of
 * any member. CheckPanoramaViability is the gate the commands use, and GetLayerList reads layer
 * names from the active drawing.
 */
using System;
using System.Collections.Generic;

using System.Windows.Forms;

using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Windows;

using acApp = Autodesk.AutoCAD.ApplicationServices.Application;

using Autodesk.AutoCAD.DatabaseServices;
using acDb = Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;

namespace Orbit.Utils
{
    internal static class Common
    {
        /// <summary>
        /// Keyed by layer name; AddasPolygonChecked keeps one entry per layer.
        /// </summary>
        internal static Dictionary<string, bool> asPolygonChecked = new Dictionary<string, bool>();
        internal static List<string> orbitLayers = new List<string>();

        /// <summary>
        /// Written by MouseEvents.iniciar with the output of changeAngle, in degrees.
        /// </summary>
        internal static double angle = 0.0;

        internal static IWin32Window AcadWindow = null;
        internal static PanoWindow OrbitPanoControl = null;
        internal static bool NewPanoWindow = false;
        static Common()
        {
            if (Logger.isInfoEnabled)
                Logger.log.Info("Utils Common Begin");

            AcadWindow = new WindowWrapper(acApp.MainWindow.Handle);

            if (Logger.isInfoEnabled)
                Logger.log.Info("Utils Common End");
        }

        internal static void ShowStatus(string message)
        {
            acApp.StatusBar.Panes[0].Text = message;
        }

        /// <summary>
        /// Once the palette control exists, the answer is orbitReady and publicationLoaded
        /// together. Before that, it is true when serverUrl, username and password are all
        /// non-empty in the configuration; for example, it is false if only the password is
        /// missing.
        /// </summary>
        internal static bool CheckPanoramaViability()
        {
            if (Logger.isInfoEnabled)
                Logger.log.Info("OpenPanoWindowTool CheckPanoramaViability Begin");

            bool viabilityResult = false;
            if (OrbitPanoControl != null)
            {
                if (Logger.isDebugEnabled)
                    Logger.log.Debug("OrbitPanoControl available to check against it");

                viabilityResult = OrbitPanoControl.orbitReady && OrbitPanoControl.publicationLoaded;
            }
            else
            {
                if (Logger.isDebugEnabled)
                    Logger.log.Debug("There was no OrbitPanoControl available to check against it");

                viabilityResult = (!string.IsNullOrEmpty(Config.GetConfigKey("serverUrl")) && !string.IsNullOrEmpty(Config.GetConfigKey("username")) && !string.IsNullOrEmpty(Config.GetConfigKey("password")));
            }

            if (Logger.isDebugEnabled)
                Logger.log.Debug("Checking result: " + viabilityResult.ToString());

            if (Logger.isInfoEnabled)
                Logger.log.Info("OpenPanoWindowTool CheckPanoramaViability End");

            return viabilityResult;
        }

        public static List<string> GetLayerList()
        {
            if (Logger.isInfoEnabled)
                Logger.log.Info("GetLayerList Begin");

            List<string> listLayers = new List<string>();

            // Locking lets objects be opened when the caller runs in application context, such as
            // a Session command.
            using (acApp.DocumentManager.MdiActiveDocument.LockDocument())
            {
                using (Transaction tr = acApp.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartTransaction())
                {
                    try
                    {
                        LayerTable table = (LayerTable)acApp.DocumentManager.MdiActiveDocument.TransactionManager.GetObject(acApp.DocumentManager.MdiActiveDocument.Database.LayerTableId, OpenMode.ForWrite, false);
                        LayerTableRecord layer = null;
                        foreach (ObjectId id in table)
                        {
                            layer = (LayerTableRecord)tr.GetObject(id.GetObject(OpenMode.ForWrite, true).ObjectId, OpenMode.ForWrite, true, true);
                            listLayers.Add(layer.Name);
                        }
                    }
                    catch (System.Exception ex)
                    {
                        if (Logger.isErrorEnabled)
                            Logger.log.Error(ex.Message, ex);
                    }
                }
            }

            if (Logger.isInfoEnabled)
                Logger.log.Info("GetLayerList End"); 

            return listLayers;
        }

        public static Dictionary<string, bool> GetasPolygonChecked()
        {
            return asPolygonChecked;
        }

        public static void AddasPolygonChecked(string layer, bool asPolygon)
        {
            // Removing and then adding makes a repeated layer name overwrite its flag instead of
            // throwing. For example, adding "Roads" true and then "Roads" false leaves one entry,
            // false.
            if (asPolygonChecked.ContainsKey(layer))
                asPolygonChecked.Remove(layer);
            asPolygonChecked.Add(layer, asPolygon);
        }

        /// <summary>
        /// Minimal IWin32Window over a raw handle, so WinForms dialogs can use the AutoCAD main
        /// window as their owner.
        /// </summary>
        private class WindowWrapper : IWin32Window
        {
            private IntPtr _hwnd;

            public WindowWrapper(IntPtr handle)
            {
                _hwnd = handle;
            }

            public IntPtr Handle
            {
                get { return _hwnd; }
            }
        }
    }
}
