/*
 * Keeps the plugin's per-user settings in a .NET configuration file under the local application
 * data folder and exposes them as string key/value pairs. The static constructor runs once, on
 * first use. It copies an embedded web client file next to the host executable, makes sure the
 * folder and the embedded log4net and settings files exist, opens the configuration, and refreshes
 * the help URL when the stored version differs from the running file version. GetConfigKey and
 * SetConfigKey then read and write appSettings, falling back to an empty string or a no-op when
 * loading failed. GetFovColor and GetDistance derive display values from the panorama and from
 * settings.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Configuration;

using Orbit.Properties;

namespace Orbit.Utils
{
    internal class Config
    {
        internal const string AppName = "Orbit Mobile Mapping";

        /// <summary>
        /// Null if LoadConfig failed; every accessor checks it before use.
        /// </summary>
        private static System.Configuration.Configuration _Config;
        /// <summary>
        /// Field-of-view color components; they stay 0 until GetFovColor runs.
        /// </summary>
        internal static byte fovR = 0;
        internal static byte fovG = 0;
        internal static byte fovB = 0;
        /// <summary>
        /// The first project label's color string is split on dots, and its last three parts become
        /// blue, green and red. "10.20.30" gives R 10, G 20, B 30, and any extra leading parts are
        /// ignored. No labels, fewer than three parts, or a part outside 0 to 255 throws and
        /// selects the fallback color.
        /// </summary>
        internal static void GetFovColor()
        {
            if (Logger.isInfoEnabled)
                Logger.log.Info("GetFovColor Begin");

            if(Common.OrbitPanoControl != null)
            {
                try
                {
                    string Label = Common.OrbitPanoControl.OrbitWebClient.GetPanorama().GetProjectLabels()[0];
                    if (Logger.isDebugEnabled)
                        Logger.log.Debug("Label is: " + Label);

                    string LabelColor = Common.OrbitPanoControl.OrbitWebClient.GetPanorama().GetProjectLabelColor(Label);
                    if (Logger.isDebugEnabled)
                        Logger.log.Debug("LabelColor is: " + LabelColor);

                    string[] sColors = LabelColor.Split(".".ToCharArray());

                    fovB = Convert.ToByte(sColors[sColors.Length - 1]);
                    fovG = Convert.ToByte(sColors[sColors.Length - 2]);
                    fovR = Convert.ToByte(sColors[sColors.Length - 3]);
                }
                catch
                {
                    fovG = 71;
                    fovB = 148;
                    fovR = 34;
                }
            }
            else
            {
                // Same fallback when there is no panorama control to ask.
                fovG = 71;
                fovB = 148;
                fovR = 34;
            }
            

            if (Logger.isInfoEnabled)
                Logger.log.Info("GetFovColor End");
        }

        static Config()
        {
			if (Logger.isInfoEnabled)
                Logger.log.Info("Config Load Begin");

			PasteWebClient();
            // CheckConfig runs before LoadConfig so the per-user folder and its files exist when
            // the configuration is opened from that folder.
            CheckConfig(false);
            LoadConfig();

            if (_Config != null)
            {
                // A missing version key reads as an empty string and is compared like any other
                // value; the comparison ignores case.
                string oldVersion = GetConfigKey("version");
                if (!oldVersion.Equals(WindowsCommon.getFileVersion(), StringComparison.CurrentCultureIgnoreCase))
                {
                    UpdateConfig();
                }
            }

            if (Logger.isInfoEnabled)
                Logger.log.Info("Config Load End");
        }

        /// <summary>
        /// Writes the embedded settings file and its DLL into the temp folder, because
        /// OpenExeConfiguration takes the DLL path and reads the matching .config file beside it.
        /// Only helpURL is copied into the user's configuration before version is stamped, so
        /// user-entered keys such as serverUrl are kept.
        /// </summary>
        private static void UpdateConfig()
        {
            if (Logger.isInfoEnabled)
                Logger.log.Info("Config UpdateConfig Begin");

            string tempPath = Environment.GetEnvironmentVariable("temp");

            string finalappname = "Orbit.AMAP.dll.config";
            string finalconfigPath = Path.Combine(tempPath, finalappname);
            System.IO.File.WriteAllBytes(finalconfigPath, Orbit.Properties.Resources.Orbit_AMAP_dll);

            finalappname = "Orbit.AMAP.dll";
            string finalappPath = Path.Combine(tempPath, finalappname);
            System.IO.File.WriteAllBytes(finalappPath, Orbit.Properties.Resources.Orbit_AMAP);

            System.Configuration.Configuration tmpConfig = System.Configuration.ConfigurationManager.OpenExeConfiguration(finalappPath);
            if (tmpConfig != null)
            {
                string key = "";
                try
                {
                    key = "helpURL";
                    // If the shipped file has no helpURL entry, the indexer yields null and this
                    // line throws. The version is then not stamped, the temp files stay, and the
                    // update is retried on the next load.
                    SetConfigKey(key, tmpConfig.AppSettings.Settings[key].Value);
                    key = "version";
                    SetConfigKey(key, WindowsCommon.getFileVersion());

                    System.IO.File.Delete(finalconfigPath);
                    System.IO.File.Delete(finalappPath);
                }
                catch (Exception ex)
                {
                    if (Logger.isErrorEnabled)
                        Logger.log.Error("UpdateConfig(\"" + key + "\")", ex);
                }
            }
            else
            {
                if (Logger.isDebugEnabled)
                    Logger.log.Debug("UpdateConfig: Configuration was not loaded");
            }

            if (Logger.isInfoEnabled)
                Logger.log.Info("Config UpdateConfig End");
        }

        private static void LoadConfig()
        {
            // The file name comes from WindowsCommon.GetTypeSourceFile for the Config type and is
            // placed in the per-user folder that CheckConfig prepares.
            string finalappPath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), @"Orbit\Orbit for Autodesk\" + WindowsCommon.GetTypeSourceFile(typeof(Config)));

            try
            {
                _Config = System.Configuration.ConfigurationManager.OpenExeConfiguration(finalappPath);
            }
            catch (Exception ex)
            {
                // On failure _Config stays null, so later reads return empty strings and writes
                // only log.
                if (Logger.isErrorEnabled)
                    Logger.log.Error("Could not load configuration: " + finalappPath, ex);

                MessageBox.Show(Common.AcadWindow, "ERROR " + ErrorCodes.CONFIG_LOAD_ERROR + ": Could not load configuration", Config.AppName, MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
        }

        /// <summary>
        /// With force false, only missing folders and files are created and existing files are left
        /// in place. With force true, the log4net and settings files are rewritten from the
        /// embedded resources.
        /// </summary>
        internal static void CheckConfig(bool force)
        {
            if (Logger.isInfoEnabled)
                Logger.log.Info("Config CheckConfig Begin");

            string configFolder = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "Orbit");

            if (!Directory.Exists(configFolder) || force)
            {
                Directory.CreateDirectory(configFolder);
            }

            configFolder = Path.Combine(configFolder, "Orbit for Autodesk");

            if (!Directory.Exists(configFolder) || force)
            {
                Directory.CreateDirectory(configFolder);
            }

            string finalappPath = Path.Combine(configFolder, "log4net.config");

            if (!File.Exists(finalappPath) || force)
            {
                File.WriteAllBytes(finalappPath, Orbit.Properties.Resources.log4net);
            }

            finalappPath = Path.Combine(configFolder, "Orbit.AMAP.dll");

            if (!File.Exists(finalappPath) || force)
            {
                File.WriteAllBytes(finalappPath, Orbit.Properties.Resources.Orbit_AMAP);
            }

            finalappPath = Path.Combine(configFolder, "Orbit.AMAP.dll.config");

            if (!File.Exists(finalappPath) || force)
            {
                File.WriteAllBytes(finalappPath, Orbit.Properties.Resources.Orbit_AMAP_dll);
            }

            if (Logger.isInfoEnabled)
                Logger.log.Info("Config CheckConfig End");
        }

        /// <summary>
        /// Application here is the WinForms class, so the file goes into the host executable's
        /// folder. An existing file is left alone. Otherwise the folder's read-only attribute is
        /// cleared before writing, and any error is shown in a message box without stopping the
        /// constructor.
        /// </summary>
        internal static void PasteWebClient()
        {
            try
            {
                string path = Application.StartupPath;
                string pathToWriteFile = path + @"\webclient_api.swf";
                if (File.Exists(pathToWriteFile))
                    return;

                byte[] buffer = Orbit.Properties.Resources.webclient_api;

                bool isReadOnly = (File.GetAttributes(path) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly;
                if (isReadOnly)
                    File.SetAttributes(path, File.GetAttributes(path) & ~FileAttributes.ReadOnly);

                File.WriteAllBytes(pathToWriteFile, buffer);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Only shapes log text: any key containing "password" in any case, such as "Password", is
        /// logged as six asterisks.
        /// </summary>
        private static string LogValue(string key, string value)
        {
            if (key != null && key.IndexOf("password", StringComparison.OrdinalIgnoreCase) >= 0)
                return "******";
            return value;
        }

        /// <summary>
        /// Returns an empty string for a missing key, an unloaded configuration or a read error;
        /// the key check ignores case through ArrayContains.
        /// </summary>
        internal static string GetConfigKey(string key)
        {
            if (Logger.isInfoEnabled)
                Logger.log.Info("Config GetConfigKey Begin");

            string result = "";

            if (_Config != null)
            {
                try
                {
                    if (ArrayContains(_Config.AppSettings.Settings.AllKeys, key))
                        result = _Config.AppSettings.Settings[key].Value;

                    if (Logger.isDebugEnabled)
                        Logger.log.Debug("GetConfigKey(\"" + key + "\") = " + LogValue(key, result));
                }
                catch (Exception ex)
                {
                    if (Logger.isErrorEnabled)
                        Logger.log.Error("GetConfigKey(\"" + key + "\")", ex);
                }
            }
            else
            {
                if (Logger.isDebugEnabled)
                    Logger.log.Debug("GetConfigKey(\"" + key + "\") = Configuration was not loaded");
            }

            if (Logger.isInfoEnabled)
                Logger.log.Info("Config GetConfigKey End");

            return result;
        }

        internal static double GetDistance()
        {
            // Defaults to 50 when the setting is missing, empty or not a number; "abc" gives 50
            // and "120" gives 120.
            double distance;
            if (!string.IsNullOrEmpty(Config.GetConfigKey("distance")))
            {
                try
                {
                    distance = Convert.ToDouble(Config.GetConfigKey("distance"));
                }
                catch (FormatException)
                {
                    distance = 50;
                }
                catch (OverflowException)
                {
                    distance = 50;
                }
            }
            else
            {
                distance = 50;
            }
            return distance;
        }

        /// <summary>
        /// Case-insensitive match, so "HelpUrl" finds an entry stored as "helpURL".
        /// </summary>
        private static bool ArrayContains(string[] array, string value)
        {
            for (int i = 0; i < array.Length; i++)
            {
                if (array[i].Equals(value, StringComparison.CurrentCultureIgnoreCase))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Updates an existing key or adds a new one, saving the file immediately each time. With
        /// no loaded configuration, it only logs.
        /// </summary>
        internal static void SetConfigKey(string key, string value)
        {
            if (Logger.isInfoEnabled)
                Logger.log.Info("Config SetConfigKey Begin");

            if (_Config != null)
            {
                try
                {
                    if (ArrayContains(_Config.AppSettings.Settings.AllKeys, key))
                    {
                        _Config.AppSettings.Settings[key].Value = value;
                        _Config.Save(ConfigurationSaveMode.Modified);

                        if (Logger.isDebugEnabled)
                            Logger.log.Debug("SetConfigKey(\"" + key + "\", \"" + LogValue(key, value) + "\") value updated");
                    }
                    else
                    {
                        _Config.AppSettings.Settings.Add(key, value);
                        _Config.Save(ConfigurationSaveMode.Modified);

                        if (Logger.isDebugEnabled)
                            Logger.log.Debug("SetConfigKey(\"" + key + "\", \"" + LogValue(key, value) + "\") new key added");
                    }
                }
                catch (Exception ex)
                {
                    if (Logger.isErrorEnabled)
                        Logger.log.Error("SetConfigKey(\"" + key + "\", \"" + LogValue(key, value) + "\")", ex);
                }
            }
            else
            {
                if (Logger.isDebugEnabled)
                    Logger.log.Debug("SetConfigKey(\"" + key + "\", \"" + LogValue(key, value) + "\") = Configuration was not loaded");
            }

            if (Logger.isInfoEnabled)
                Logger.log.Info("Config SetConfigKey End");
        }
    }
}
