// Stand-in for the host (AutoCAD Map 3D) .NET API: customization files (Autodesk.AutoCAD.Customization).
// A CustomizationSection reads and writes a plain XML file of the stand-in's own: the menu group name,
// macros (command and small image), pop menus, toolbars and the list of partial files. The host's main
// file lists partial files by full path in lower case, as the host stores them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Xml;

namespace Autodesk.AutoCAD.Customization
{
    public class CustomizationSection
    {
        public CustomizationSection()
        {
            MenuGroup = new MenuGroup();
            PartialCuiFiles = new PartialCuiFileCollection();
        }

        /// <summary>Reads the file (found ignoring case, '\' or '/'); a missing file gives an empty section bound to that name.</summary>
        public CustomizationSection(string fileName) : this()
        {
            CUIFileName = Standin.Paths.Resolve(fileName);
            if (File.Exists(CUIFileName)) Load(CUIFileName);
        }

        public string CUIFileName { get; private set; }
        public MenuGroup MenuGroup { get; }
        public string MenuGroupName { get => MenuGroup.Name; set => MenuGroup.Name = value; }
        public PartialCuiFileCollection PartialCuiFiles { get; }

        public MenuMacro getMenuMacro(string id) =>
            MenuGroup.MacroGroups.SelectMany(g => g.MenuMacros).FirstOrDefault(m => m.ElementID == id)
            ?? MenuGroup.MacroGroups.SelectMany(g => g.MenuMacros).FirstOrDefault(m => string.Equals(m.macro.Name, id, StringComparison.OrdinalIgnoreCase));

        public bool Save() { if (CUIFileName == null) return false; Write(CUIFileName); return true; }
        public bool SaveAs(string fileName) { CUIFileName = Standin.Paths.Resolve(fileName); Write(CUIFileName); return true; }

        private void Write(string file)
        {
            var doc = new XmlDocument();
            XmlElement root = doc.CreateElement("Customization");
            root.SetAttribute("menuGroup", MenuGroupName ?? "");
            doc.AppendChild(root);
            foreach (MacroGroup g in MenuGroup.MacroGroups)
            {
                XmlElement ge = Child(root, "MacroGroup", "name", g.Name);
                foreach (MenuMacro m in g.MenuMacros)
                {
                    XmlElement me = Child(ge, "Macro", "id", m.ElementID);
                    me.SetAttribute("name", m.macro.Name ?? ""); me.SetAttribute("command", m.macro.Command ?? "");
                    me.SetAttribute("smallImage", m.macro.SmallImage ?? "");
                }
            }
            foreach (PopMenu p in MenuGroup.PopMenus)
            {
                XmlElement pe = Child(root, "PopMenu", "name", p.Name);
                pe.SetAttribute("tag", p.ElementID ?? "");
                foreach (PopMenuItem i in p.PopMenuItems) { XmlElement ie = Child(pe, "Item", "macro", i.MacroID); ie.SetAttribute("name", i.Name ?? ""); }
            }
            foreach (Toolbar t in MenuGroup.Toolbars)
            {
                XmlElement te = Child(root, "Toolbar", "name", t.Name);
                foreach (ToolbarButton b in t.Buttons) { XmlElement be = Child(te, "Button", "macro", b.MacroID); be.SetAttribute("name", b.Name ?? ""); }
            }
            foreach (string f in PartialCuiFiles) Child(root, "Partial", "file", f);
            string dir = Path.GetDirectoryName(file);
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            doc.Save(file);
        }

        private static XmlElement Child(XmlElement parent, string name, string attr, string value)
        {
            XmlElement e = parent.OwnerDocument.CreateElement(name);
            e.SetAttribute(attr, value ?? "");
            parent.AppendChild(e);
            return e;
        }

        private void Load(string file)
        {
            var doc = new XmlDocument();
            doc.Load(file);
            XmlElement root = doc.DocumentElement;
            MenuGroupName = root.GetAttribute("menuGroup");
            foreach (XmlElement ge in root.SelectNodes("MacroGroup"))
            {
                var g = new MacroGroup(ge.GetAttribute("name"), MenuGroup);
                foreach (XmlElement me in ge.SelectNodes("Macro"))
                {
                    var m = new MenuMacro(g, me.GetAttribute("name"), "", me.GetAttribute("id"));
                    m.macro.Command = me.GetAttribute("command");
                    m.macro.SmallImage = me.GetAttribute("smallImage");
                }
            }
            foreach (XmlElement pe in root.SelectNodes("PopMenu"))
            {
                var p = new PopMenu(pe.GetAttribute("name"), new StringCollection(), pe.GetAttribute("tag"), MenuGroup);
                foreach (XmlElement ie in pe.SelectNodes("Item"))
                    p.PopMenuItems.Add(new PopMenuItem(ie.GetAttribute("macro"), ie.GetAttribute("name")));
            }
            foreach (XmlElement te in root.SelectNodes("Toolbar"))
            {
                var t = new Toolbar(te.GetAttribute("name"), MenuGroup);
                foreach (XmlElement be in te.SelectNodes("Button"))
                    new ToolbarButton(be.GetAttribute("macro"), be.GetAttribute("name"), t, -1);
            }
            foreach (XmlElement fe in root.SelectNodes("Partial")) PartialCuiFiles.Add(fe.GetAttribute("file"));
        }
    }

    /// <summary>Full paths of the loaded partial files; Contains ignores case.</summary>
    public class PartialCuiFileCollection : IEnumerable<string>
    {
        private readonly List<string> items = new List<string>();
        public int Count => items.Count;
        public string this[int i] => items[i];
        public bool Contains(string file) => items.Any(f => string.Equals(Standin.Paths.Norm(f), Standin.Paths.Norm(file), StringComparison.OrdinalIgnoreCase));
        public int Add(string file) { items.Add(file); return items.Count - 1; }
        public void Remove(string file) => items.RemoveAll(f => string.Equals(Standin.Paths.Norm(f), Standin.Paths.Norm(file), StringComparison.OrdinalIgnoreCase));
        public IEnumerator<string> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }

    public class MenuGroup
    {
        public string Name { get; set; }
        public List<MacroGroup> MacroGroups { get; } = new List<MacroGroup>();
        public List<PopMenu> PopMenus { get; } = new List<PopMenu>();
        public List<Toolbar> Toolbars { get; } = new List<Toolbar>();
    }

    public class MacroGroup
    {
        public MacroGroup(string name, MenuGroup parent) { Name = name; parent?.MacroGroups.Add(this); }
        public string Name { get; }
        public List<MenuMacro> MenuMacros { get; } = new List<MenuMacro>();
    }

    public class Macro
    {
        public string Name { get; set; }
        /// <summary>The macro text, e.g. "^C^COPanoPos".</summary>
        public string Command { get; set; }
        public string SmallImage { get; set; }
    }

    public class MenuMacro
    {
        /// <summary>The command becomes the macro "^C^C" + command; tag is the element id.</summary>
        public MenuMacro(MacroGroup group, string name, string command, string tag)
        {
            ElementID = tag;
            macro = new Macro { Name = name, Command = string.IsNullOrEmpty(command) ? "" : "^C^C" + command };
            group?.MenuMacros.Add(this);
        }
        public string ElementID { get; }
        public Macro macro { get; }
    }

    public class PopMenu
    {
        public PopMenu(string name, StringCollection aliases, string tag, MenuGroup parent)
        { Name = name; ElementID = tag; parent?.PopMenus.Add(this); }
        public string Name { get; }
        public string ElementID { get; }
        public List<PopMenuItem> PopMenuItems { get; } = new List<PopMenuItem>();
    }

    public class PopMenuItem
    {
        public PopMenuItem(MenuMacro macro, string name, PopMenu parent, int index) : this(macro?.ElementID, name)

        {
            if (parent == null) return;
            if (index < 0 || index > parent.PopMenuItems.Count) parent.PopMenuItems.Add(this);
            else parent.PopMenuItems.Insert(index, this);
        }
        internal PopMenuItem(string macroId, string name) { MacroID = macroId; Name = name; }
        public string MacroID { get; }
        public string Name { get; }
    }

    public class Toolbar
    {
        public Toolbar(string name, MenuGroup parent) { Name = name; parent?.Toolbars.Add(this); }
        public string Name { get; }
        public List<ToolbarButton> Buttons { get; } = new List<ToolbarButton>();
    }

    public class ToolbarButton
    {
        public ToolbarButton(string macroId, string name, Toolbar parent, int index)
        {
            MacroID = macroId; Name = name;
            if (parent == null) return;
            if (index < 0 || index > parent.Buttons.Count) parent.Buttons.Add(this); else parent.Buttons.Insert(index, this);
        }
        public string MacroID { get; }
        public string Name { get; }

    }
}

namespace Standin
{
    /// <summary>Path helpers: Windows-style paths from the plug-in ('\' separators, any case) are found on this machine.</summary>
    internal static class Paths
    {
        internal static string Norm(string p) => (p ?? "").Replace('\\', '/');

        /// <summary>An existing file or folder matching the path ignoring case and separator style; else
        /// the path with '/' separators where the folder part exists, else the path as given.</summary>
        internal static string Resolve(string path)
        {
            if (string.IsNullOrEmpty(path) || File.Exists(path) || Directory.Exists(path)) return path;
            if (System.IO.Path.DirectorySeparatorChar == '\\') return path;
            string hit = Walk(path) ?? Walk(Norm(path));
            if (hit != null) return hit;
            string n = Norm(path);
            return Directory.Exists(System.IO.Path.GetDirectoryName(n) ?? "") ? n : path;
        }

        private static string Walk(string p)
        {
            string cur = p.StartsWith("/") ? "/" : ".";
            foreach (string part in p.Split('/'))
            {
                if (part.Length == 0) continue;
                string next = System.IO.Path.Combine(cur, part);
                if (!File.Exists(next) && !Directory.Exists(next))
                {
                    if (!Directory.Exists(cur)) return null;
                    next = Directory.GetFileSystemEntries(cur).FirstOrDefault(e => string.Equals(System.IO.Path.GetFileName(e), part, StringComparison.OrdinalIgnoreCase));
                    if (next == null) return null;
                }
                cur = next;
            }
            return cur;
        }
    }
}
