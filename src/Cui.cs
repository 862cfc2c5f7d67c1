/*
 * Builds and loads an AutoCAD partial customization file that gives the add-in's commands a
 * toolbar and a pull-down menu. The OCUI command calls BuildCui, which finds the main
 * customization file through MENUNAME and reuses its extension. Nothing is done when the partial
 * file in the local application data folder is already listed and on disk. Otherwise BuildCui
 * unloads any partial file with the same base name, generates the file by reflection over one
 * command class if it does not exist, and loads it. Loading and unloading are queued as
 * command-line strings, with system variables set beforehand and restored afterwards.
 */
using System;
using System.IO;
using System.Reflection;

using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Customization;

using log4net;


namespace Orbit
{
    public static class Cui
    {
        /// <summary>
        /// The type name, menu name and file name are fixed, so every run targets the same partial
        /// file, Orbit.cuix or Orbit.cui, under the folder built below.
        /// </summary>
        [CommandMethod("Orbit", "OCUI", CommandFlags.Modal)]
        public static void OCUI()
        {
            Cui.BuildCui("MyCommands", @"Orbit Mobile Mapping", "Orbit");
        }

        internal static void BuildCui(string typeName, string menuName, string cuiName)
        {
            if (Logger.isInfoEnabled)
                Logger.log.Info("CUI BuildCui Begin");

            try
            {
                //__ Get the current partial customization file in use.
                CustomizationSection cs;
                // The .cuix name is tried first, and .cui is used if that file is missing. The
                // chosen extension is reused for the partial file so both files share a format.
                string cuiExtWithDot = ".cuix";
                string file = Application.GetSystemVariable("MENUNAME") + cuiExtWithDot;
                if (File.Exists(file))
                {
                    cs = new CustomizationSection(file);
                }
                else
                {
                    cuiExtWithDot = ".cui";
                    file = Application.GetSystemVariable("MENUNAME") + cuiExtWithDot;
                    cs = new CustomizationSection(file);
                }

                PartialCuiFileCollection pcfc = cs.PartialCuiFiles;

                //__ Create the new menu if it doesn't exist
                string cuiDir = Path.Combine(Environment.GetFolderPath(
                    Environment.SpecialFolder.LocalApplicationData), @"Orbit\Orbit for Autodesk\cui");
                // The folder is created on first use so CreateCui can save into it.
                if (!Directory.Exists(cuiDir))
                    Directory.CreateDirectory(cuiDir);
                string cuiFile = Path.Combine(cuiDir, cuiName + cuiExtWithDot);

                // Nothing is reloaded when the partial file is both in the main file's list and on
                // disk. If either condition fails, the unload and load steps run, and the file is
                // created only if it is missing.
                if (pcfc.Contains(cuiFile) && File.Exists(cuiFile))
                {
                    if (Logger.isDebugEnabled)
                        Logger.log.Debug("CUI file already loaded");
                }
                else
                {
                    // Every listed partial file whose base name equals cuiName, ignoring case, is
                    // unloaded before the load. It is unloaded by its menu group name, or by its
                    // base name when the group name is null.
                    for (int i = 0; i < pcfc.Count; i++)
                    {
                        string pcuiFile = pcfc[i];
                        string pcuiFileNameWithoutExt = Path.GetFileNameWithoutExtension(pcuiFile);
                        if (pcuiFileNameWithoutExt.Equals(cuiName, StringComparison.InvariantCultureIgnoreCase))
                        {
                            UnLoadCui(new CustomizationSection(pcuiFile).MenuGroupName ?? pcuiFileNameWithoutExt);
                            if (Logger.isDebugEnabled)
                                Logger.log.Debug("CUI unloaded: " + pcuiFileNameWithoutExt);
                        }
                    }

                    // An existing file is reused as it is. CreateCui can change cuiFile through
                    // ref to the name it saved under, and that name is what gets loaded.
                    if (!File.Exists(cuiFile))
                        CreateCui(typeName, ref cuiFile, menuName);

                    LoadCui(cuiFile);
                }
            }
            catch (System.Exception ex)
            {
                // Any failure is logged and not rethrown, so the command still ends with the
                // closing log entry.
                if (Logger.isErrorEnabled)
                    Logger.log.Error("Error building menu", ex);
            }

            if (Logger.isInfoEnabled)
                Logger.log.Info("CUI BuildCui End");
        }

        /// <summary>
        /// Writes a fresh partial file. It deletes any old one, scans one command class for
        /// CommandMethod methods, and adds a toolbar button and menu item for each command whose
        /// icon exists. cuiName here receives BuildCui's menu name.
        /// </summary>
        private static void CreateCui(string typeName, ref string cuiFile, string cuiName)
        {
            if (Logger.isInfoEnabled)
                Logger.log.Info("CUI CreateCui Begin");

            if (File.Exists(cuiFile))
                File.Delete(cuiFile);

            CustomizationSection csn = new CustomizationSection();
            // Spaces become underscores, so "Orbit Mobile Mapping" becomes "Orbit_Mobile_Mapping".
            // The same text names the macro group.
            csn.MenuGroupName = cuiName.Replace(" ", "_");
            MacroGroup macroGroup = new MacroGroup(csn.MenuGroupName, csn.MenuGroup);

            Assembly asm = System.Reflection.Assembly.GetExecutingAssembly();
            object[] attributes = asm.GetCustomAttributes(typeof(CommandClassAttribute), true);
            Type[] types;
            // When the assembly declares CommandClass attributes, only their types are searched;
            // otherwise every public type is searched.
            if (attributes.Length > 0)
            {
                // Use the list of types
                types = new Type[attributes.Length];
                int index = 0;
                foreach (CommandClassAttribute attrib in attributes)
                {
                    if (attrib != null)
                        types[index++] = attrib.Type;
                }
            }
            else
            {
                // Get all the public types
                types = asm.GetExportedTypes();
            }

            // Create a toolbar and a popmenu.
            System.Collections.ArrayList toolbar = new System.Collections.ArrayList();
            System.Collections.ArrayList menu = new System.Collections.ArrayList();

            System.Collections.Specialized.StringCollection globals =
                new System.Collections.Specialized.StringCollection();
            // This one alias list is handed to the pop menu created below.
            globals.Add("t_" + cuiName);

            foreach (Type t in types)
            {
                // Only the first type whose name matches typeName, ignoring case, is used; the
                // break below ends the search after it.
                if (t.Name.Equals(typeName, StringComparison.InvariantCultureIgnoreCase))
                {
                    if (Logger.isDebugEnabled)
                        Logger.log.Debug("Type \"" + t.Name + "\" found");

                    // The toolbar and menu are added only for the first command that has an icon,
                    // so a class whose commands have no icons adds neither.
                    bool menuCreated = false;

                    MethodInfo[] mia = t.GetMethods();
                    foreach (MethodInfo mi in mia)
                    {
                        if (Logger.isDebugEnabled)
                            Logger.log.Debug("Method to process: \"" + mi.Name + "\"");

                        attributes = mi.GetCustomAttributes(typeof(CommandMethodAttribute), true);
                        foreach (Object obj in attributes)
                        {
                            CommandMethodAttribute cmdattr = (CommandMethodAttribute)obj;

                            if (Logger.isDebugEnabled)
                                Logger.log.Debug("Command name: \"" + cmdattr.GlobalName + "\"");

                            // The global command name doubles as the icon file name, so a command
                            // named ABC needs icons\ABC.bmp in the assembly's folder. Commands
                            // without that file are left out.
                            string strSmall = cmdattr.GlobalName;

                            string strSmallIconDir = Path.GetDirectoryName(
                                                    System.Reflection.Assembly.GetExecutingAssembly().Location) + @"\icons\";

                            // The assembly's Location is a plain path, stored as the image as it is.
                            string strSmallIconPath = strSmallIconDir + strSmall + ".bmp";

                            if (System.IO.File.Exists(strSmallIconPath.Replace("file:\\", "")))
                            {
                                if (Logger.isDebugEnabled)
                                    Logger.log.Debug("Command's icon exists");

                                //__ Create a toolbar & menu with the name of the program.
                                if (!menuCreated)
                                {
                                    toolbar.Add(new Toolbar(cuiName, csn.MenuGroup));
                                    menu.Add(new PopMenu(cuiName, globals, ("p_" + cuiName), csn.MenuGroup));
                                    menuCreated = true;
                                }

                                // Add a menu item for the tool.
                                Autodesk.AutoCAD.Customization.MenuMacro mmacro = new MenuMacro(macroGroup,
                                    mi.Name, cmdattr.GlobalName, mi.Name);


                                mmacro.macro.SmallImage = strSmallIconPath;

                                string friendlyName = mi.Name;
                                var cuiAttr = mi.GetCustomAttributes(typeof(CUIInfo), true);
                                // The first CUIInfo attribute supplies the label shown on both
                                // items; without one, the method name is used.
                                if (cuiAttr != null && cuiAttr.Length > 0)
                                {
                                    friendlyName = ((CUIInfo)cuiAttr[0]).GetFriendlyName();                                   
                                }


                                // Both items go into the last toolbar and menu added, which are
                                // the ones created for this type. The menu item index equals the
                                // current item count, so each item lands at the end.
                                ToolbarButton tb = new ToolbarButton(
                                    mmacro.ElementID, friendlyName,
                                    (Toolbar)toolbar[toolbar.Count - 1], -1);
                                PopMenuItem pm = new PopMenuItem(mmacro,
                                    friendlyName,
                                    (PopMenu)menu[menu.Count - 1],
                                    ((PopMenu)menu[menu.Count - 1]).PopMenuItems.Count);
                                if (Logger.isDebugEnabled)
                                    Logger.log.Debug("Command added to the toolbar");
                            }
                        }
                    }
                    break;
                }
            }

            // Save the CUI file.
            csn.SaveAs(cuiFile);
            // The file name the section holds after saving is passed back through ref, and
            // BuildCui loads that name.
            cuiFile = csn.CUIFileName;

            if (Logger.isInfoEnabled)
                Logger.log.Info("CUI CreateCui End");
        }

        /// <summary>
        /// Queues cuiload with NOMUTT set to 1 and FILEDIA set to 0, so the file name is taken from
        /// the command line rather than a dialog. Commands that restore both saved values are
        /// queued after it.
        /// </summary>
        private static void LoadCui(string cuiFile)
        {
            if (Logger.isInfoEnabled)
                Logger.log.Info("CUI LoadCui Begin");

            Autodesk.AutoCAD.ApplicationServices.Document doc = Application.DocumentManager.MdiActiveDocument;

            // Both values are read before anything is queued, so the restore strings carry the
            // earlier settings even though all queued strings run later and in the order sent.
            object sys_NoMutt = Application.GetSystemVariable("NOMUTT");
            object sys_fileDia = Application.GetSystemVariable("FILEDIA");
            try
            {
                doc.SendStringToExecute("(setvar \"NOMUTT\" 1)(princ) ", false, false, false);
                doc.SendStringToExecute("(setvar \"FILEDIA\" 0)(princ) ", false, false, false);

                doc.SendStringToExecute("_.cuiload \"" +
                    cuiFile + "\" ", false, false, false);

                doc.SendStringToExecute("(setvar \"FILEDIA\" " + sys_fileDia.ToString() + ")(princ) ", false, false, false);
                doc.SendStringToExecute("(setvar \"NOMUTT\" " + sys_NoMutt.ToString() + ")(princ) ", false, false, false);
            }
            catch (Autodesk.AutoCAD.Runtime.Exception ex)
            {
                // Only AutoCAD runtime exceptions are caught here; others reach BuildCui, which
                // logs them.
                if (Logger.isErrorEnabled)
                    Logger.log.Error("ERROR", ex);
            }

            if (Logger.isInfoEnabled)
                Logger.log.Info("CUI LoadCui End");
        }

        /// <summary>
        /// Takes a menu group name, not a path, and unloads it through menuunload inside an
        /// AutoLISP command call. NOMUTT is set to 1 first and its saved value restored afterwards.
        /// </summary>
        private static void UnLoadCui(string cuiName)
        {
            if (Logger.isInfoEnabled)
                Logger.log.Info("CUI UnloadCui Begin");

            try
            {
                Autodesk.AutoCAD.ApplicationServices.Document doc = Application.DocumentManager.MdiActiveDocument;

                // Read as text before anything is queued, so the restore string carries the
                // earlier value.
                string sys_NoMutt = Application.GetSystemVariable("NOMUTT").ToString();
                doc.SendStringToExecute("(setvar \"NOMUTT\" 1)(princ) ", false, false, false);

                doc.SendStringToExecute("(command \"_.menuunload\" \"" + cuiName + "\") ", false, false, false);

                doc.SendStringToExecute("(setvar \"NOMUTT\" " + sys_NoMutt.ToString() + ")(princ) ", false, false, false);
            }
            catch (Autodesk.AutoCAD.Runtime.Exception ex)
            {
                if (Logger.isErrorEnabled)
                    Logger.log.Error("ERROR", ex);
            }

            if (Logger.isInfoEnabled)
                Logger.log.Info("CUI UnloadCui End");
        }
    }
}
