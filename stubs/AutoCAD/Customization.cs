// Stand-in for the host (AutoCAD Map 3D) .NET API: customization files (Autodesk.AutoCAD.Customization).
// A CustomizationSection reads and writes a plain XML file of the stand-in's own: the menu group name,
// macros (command and small image), pop menus, toolbars and the list of partial files. The host's main
// file lists partial files by full path in lower case, as the host stores them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Autodesk.AutoCAD.Customization
{
	public class CustomizationSection
	{
		public CustomizationSection()
		{
			MenuGroup = new MenuGroup();
			PartialCuiFiles = new PartialCuiFileCollection();
		}

		/// <summary>A missing file gives an empty section bound to that name.</summary>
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

		public bool Save() => CUIFileName != null && SaveAs(CUIFileName);

		/// <summary>
		/// Writes a plain XML file of the stub's own layout, unlike AutoCAD, which saves a CUIx
		/// package.
		/// </summary>
		public bool SaveAs(string fileName)
		{
			CUIFileName = Standin.Paths.Resolve(fileName);
			Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(CUIFileName)));
			XElement E(string name, string attr, string value, params object[] content) => new XElement(name, new XAttribute(attr, value ?? ""), content);
			E("Customization", "menuGroup", MenuGroupName,
				MenuGroup.MacroGroups.Select(g => E("MacroGroup", "name", g.Name, g.MenuMacros.Select(m => E("Macro", "id", m.ElementID,
					new XAttribute("name", m.macro.Name ?? ""), new XAttribute("command", m.macro.Command ?? ""), new XAttribute("smallImage", m.macro.SmallImage ?? ""))))),
				MenuGroup.PopMenus.Select(p => E("PopMenu", "name", p.Name, new XAttribute("tag", p.ElementID ?? ""),
					p.PopMenuItems.Select(i => E("Item", "macro", i.MacroID, new XAttribute("name", i.Name ?? ""))))),
				MenuGroup.Toolbars.Select(t => E("Toolbar", "name", t.Name, t.Buttons.Select(b => E("Button", "macro", b.MacroID, new XAttribute("name", b.Name ?? ""))))),
				PartialCuiFiles.Select(f => E("Partial", "file", f))).Save(CUIFileName);
			return true;
		}

		private void Load(string file)
		{
			XElement root = XElement.Load(file);
			MenuGroupName = (string)root.Attribute("menuGroup");
			foreach (XElement ge in root.Elements("MacroGroup"))
			{
				var g = new MacroGroup((string)ge.Attribute("name"), MenuGroup);
				foreach (XElement me in ge.Elements("Macro"))
				{
					var m = new MenuMacro(g, (string)me.Attribute("name"), "", (string)me.Attribute("id"));
					m.macro.Command = (string)me.Attribute("command");
					m.macro.SmallImage = (string)me.Attribute("smallImage");
				}
			}
			foreach (XElement pe in root.Elements("PopMenu"))
			{
				var p = new PopMenu((string)pe.Attribute("name"), null, (string)pe.Attribute("tag"), MenuGroup);
				p.PopMenuItems.AddRange(pe.Elements("Item").Select(i => new PopMenuItem((string)i.Attribute("macro"), (string)i.Attribute("name"))));
			}
			foreach (XElement te in root.Elements("Toolbar"))
			{
				var t = new Toolbar((string)te.Attribute("name"), MenuGroup);
				t.Buttons.AddRange(te.Elements("Button").Select(b => new ToolbarButton((string)b.Attribute("macro"), (string)b.Attribute("name"), null, -1)));
			}
			foreach (XElement fe in root.Elements("Partial")) PartialCuiFiles.Add((string)fe.Attribute("file"));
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
		public string Command { get; set; }
		public string SmallImage { get; set; }
	}

	public class MenuMacro
	{
		/// <summary>
		/// This stub puts ^C^C in front of a non-empty command, unlike AutoCAD's MenuMacro, which
		/// keeps the command string as given.
		/// </summary>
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
		/// <summary>
		/// The aliases argument is ignored in this stub, unlike AutoCAD's PopMenu, which keeps them
		/// in its Aliases collection.
		/// </summary>
		public PopMenu(string name, System.Collections.Specialized.StringCollection aliases, string tag, MenuGroup parent)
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
	/// <summary>Windows-style paths from the plug-in ('\' separators, any case) are found on this machine.</summary>
	internal static class Paths
	{
		internal static string Norm(string p) => (p ?? "").Replace('\\', '/');

		/// <summary>The existing file or folder matching the path ignoring case and separators; else the path
		/// with '/' where its folder exists, else the path as given.</summary>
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
