using System;
using System.IO;
using System.Reflection;

namespace Orbit.Utils
{
    /// <summary>
    /// This class provides utility functions for windows
    /// </summary>
    internal static class WindowsCommon
    {
        /// <summary>
        /// Gets the directory of the DLL that defines this type
        /// </summary>
        /// <param name="type">The type</param>
        /// <returns>The directory of the DLL (ie - f:\foo)</returns>
        internal static string GetTypeSourcePath( Type type )
        {
            // Log the parameters
            if ( Logger.isInfoEnabled )
                Logger.log.Info( "Get " + type.ToString() + "'s path" );
            // A null type throws, already in the log line when Info is enabled.
            return Path.GetDirectoryName(Assembly.GetAssembly(type).Location);
        }

        /// <summary>
        /// Gets the file that defines this type
        /// </summary>
        /// <param name="type">The type</param>
        /// <returns>The file name of the DLL (ie - bar.dll)</returns>
        internal static string GetTypeSourceFile(Type type)
        {
            if (Logger.isInfoEnabled)
                Logger.log.Info("Get " + type.ToString() + "'s source file");
            return Path.GetFileName(Assembly.GetAssembly(type).Location);
        }

        /// <summary>
        /// Gets the version of the plug-in
        /// </summary>
        /// <returns>the product version, as specified in the AssemblyInformational attribute</returns>
        internal static string getFileVersion()
        {
            if (Logger.isInfoEnabled)
                Logger.log.Info("Get plug-in's version");
            // Rejoins the two helper results into the assembly's full path, e.g. "f:\foo" and
            // "bar.dll" give "f:\foo\bar.dll". Each helper logs its own Info line, so one version
            // lookup writes three entries.
            System.Diagnostics.FileVersionInfo fi = System.Diagnostics.FileVersionInfo.GetVersionInfo(Path.Combine(
                GetTypeSourcePath (typeof (WindowsCommon)),
                GetTypeSourceFile (typeof (WindowsCommon))));
            // This can be null when the file carries no version resource.
            return fi.ProductVersion;
        }
    }
}
