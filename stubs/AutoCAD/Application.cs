// Stand-in for the host (AutoCAD Map 3D) .NET API: the application and its documents
// (Autodesk.AutoCAD.ApplicationServices and .Core, which share one state: system variables, events,
// document manager, status bar, main window, menus) and the palette tool windows (Autodesk.AutoCAD.Windows).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.Gis.Map.Platform;
using WinForms = System.Windows.Forms;

namespace Autodesk.AutoCAD.ApplicationServices.Core
{
	public static class Application
	{
		public static Version Version { get; } = new Version(24, 0);
		public static DocumentCollection DocumentManager { get; } = new DocumentCollection();
		public static Windows.Window MainWindow { get { Standin.CadHost.Start(); return Standin.CadHost.Window; } }
		public static Windows.StatusBar StatusBar { get { Standin.CadHost.Start(); return Standin.CadHost.Status; } }
		public static object GetSystemVariable(string name) => Standin.SysVars.Get(name);
		public static void SetSystemVariable(string name, object value) => Standin.SysVars.Set(name, value);
		public static event EventHandler Idle;
#pragma warning disable CS0067 // the stand-in's QUIT is never aborted
		public static event EventHandler QuitAborted;
#pragma warning restore CS0067
		public static event PreTranslateMessageEventHandler PreTranslateMessage;
		internal static void RaiseIdle() => Standin.CadHost.Raise(Idle, null, EventArgs.Empty);
		internal static void RaisePreTranslate(PreTranslateMessageEventArgs e) => Standin.CadHost.Raise(PreTranslateMessage, null, e);
		public static void ReloadAllMenus() => Standin.CadHost.ReloadMenus();
		public static void UpdateScreen() => Standin.CadHost.Invalidate();
	}
}

namespace Autodesk.AutoCAD.ApplicationServices
{
	/// <summary>The same state as ApplicationServices.Core.Application.</summary>
	public static class Application
	{
		public static Version Version => Core.Application.Version;
		public static DocumentCollection DocumentManager => Core.Application.DocumentManager;
		public static Windows.Window MainWindow => Core.Application.MainWindow;
		public static Windows.StatusBar StatusBar => Core.Application.StatusBar;
		public static object GetSystemVariable(string name) => Core.Application.GetSystemVariable(name);
		public static void SetSystemVariable(string name, object value) => Core.Application.SetSystemVariable(name, value);
		public static event EventHandler Idle { add => Core.Application.Idle += value; remove => Core.Application.Idle -= value; }
		public static event EventHandler QuitAborted { add => Core.Application.QuitAborted += value; remove => Core.Application.QuitAborted -= value; }
		public static event PreTranslateMessageEventHandler PreTranslateMessage { add => Core.Application.PreTranslateMessage += value; remove => Core.Application.PreTranslateMessage -= value; }
		public static void ReloadAllMenus() => Core.Application.ReloadAllMenus();
		public static void UpdateScreen() => Core.Application.UpdateScreen();
	}

	public class PreTranslateMessageEventArgs : EventArgs
	{
		internal PreTranslateMessageEventArgs(Standin.Msg m) { Message = m; }
		public Standin.Msg Message { get; }
	}
	public delegate void PreTranslateMessageEventHandler(object sender, PreTranslateMessageEventArgs e);

	public class CommandEventArgs : EventArgs
	{
		internal CommandEventArgs(string name) { GlobalCommandName = name; }
		public string GlobalCommandName { get; }
	}
	public delegate void CommandEventHandler(object sender, CommandEventArgs e);

	public class DocumentCollectionEventArgs : EventArgs
	{
		internal DocumentCollectionEventArgs(Document d) { Document = d; }
		public Document Document { get; }
	}
	public delegate void DocumentCollectionEventHandler(object sender, DocumentCollectionEventArgs e);

	/// <summary>A counted lock: the document stays locked until each of its locks is disposed.</summary>
	public class DocumentLock : IDisposable
	{
		private Document doc;
		internal DocumentLock(Document doc) { this.doc = doc; doc.Locks++; }
		public void Dispose() { if (doc != null) doc.Locks--; doc = null; }
	}

	public enum DocumentLockMode { NotLocked, Write }

	public class Document
	{
		internal Document(string name)
		{
			Name = name;
			Database = new Database();
			Editor = new Editor(this);
		}
		public string Name { get; internal set; }
		public Database Database { get; }
		public Editor Editor { get; }
		public DatabaseServices.TransactionManager TransactionManager => Database.TransactionManager;
		public string CommandInProgress { get; internal set; } = "";
		public DocumentLock LockDocument() => new DocumentLock(this);
		internal int Locks;
		public DocumentLockMode LockMode() => Locks > 0 ? DocumentLockMode.Write : DocumentLockMode.NotLocked;

		public void SendStringToExecute(string command, bool activate, bool wrapUpInactiveDoc, bool echoCommand) => Input.Append(command);

		public event CommandEventHandler CommandWillStart;
		public event CommandEventHandler CommandEnded;
		public event EventHandler ViewChanged;
		internal void RaiseWillStart(string n) => Standin.CadHost.Raise(CommandWillStart, this, new CommandEventArgs(n));
		internal void RaiseEnded(string n) => Standin.CadHost.Raise(CommandEnded, this, new CommandEventArgs(n));
		internal void RaiseViewChanged() => Standin.CadHost.Raise(ViewChanged, this, EventArgs.Empty);

		internal readonly StringBuilder Input = new StringBuilder();
		internal Point3d ViewCenter = new Point3d(0, 0, 0);
		internal double ViewSize = 100;
		internal readonly List<ObjectId> Implied = new List<ObjectId>();
		internal ObjectId LastEntity;
		internal TransientManager TransientManager { get; } = new TransientManager();
		internal AcMapMap Map { get; } = new AcMapMap();
		public override string ToString() => Name;
	}

	public class DocumentCollection : IEnumerable
	{
		private readonly List<Document> docs = new List<Document>();
		private Document active;
		private int counter;
		public int Count => docs.Count;
		public Document MdiActiveDocument { get => active; set => Activate(value); }
		public IEnumerator GetEnumerator() => docs.ToList().GetEnumerator();

		public event DocumentCollectionEventHandler DocumentActivated;
		public event DocumentCollectionEventHandler DocumentToBeDeactivated;

		/// <summary>A new drawing named after the file, filled by running the file as a script.</summary>
		public Document Open(string fileName)
		{
			string path = Standin.Paths.Resolve(fileName);
			if (!System.IO.File.Exists(path)) throw new Runtime.Exception(Runtime.ErrorStatus.InvalidInput, "File not found: " + fileName);
			Document d = Create(System.IO.Path.GetFileNameWithoutExtension(path) + ".dwg");
			d.Input.Insert(0, System.IO.File.ReadAllText(path) + "\n");
			return d;
		}

		internal Document Create(string name)
		{
			var d = new Document(name ?? "Drawing" + (++counter) + ".dwg");
			docs.Add(d);
			Activate(d);
			Standin.CadHost.DocumentsChanged();
			return d;
		}

		internal void Activate(Document d)
		{
			if (d == null || d == active || !docs.Contains(d)) return;
			Document old = active;
			if (old != null) Standin.CadHost.Raise(DocumentToBeDeactivated, this, new DocumentCollectionEventArgs(old));
			active = d;
			// Leftover input moves on, so scripts carry on.
			if (old != null && old.Input.Length > 0) { d.Input.Append(old.Input.ToString()); old.Input.Clear(); }
			Standin.CadHost.Raise(DocumentActivated, this, new DocumentCollectionEventArgs(d));
			Standin.CadHost.DocumentsChanged();
		}

		internal void Close(Document d)
		{
			if (!docs.Contains(d)) return;
			if (d == active)
			{
				Document next = docs.LastOrDefault(x => x != d);
				if (next != null) Activate(next);
				else { Standin.CadHost.Raise(DocumentToBeDeactivated, this, new DocumentCollectionEventArgs(d)); active = null; }
			}
			docs.Remove(d);
			if (active == null) { string rest = d.Input.ToString(); d.Input.Clear(); Create(null).Input.Append(rest); }
			Standin.CadHost.DocumentsChanged();
		}

		internal void Reset() { docs.Clear(); active = null; counter = 0; }
	}
}

namespace Autodesk.AutoCAD.Windows
{
	public class Window
	{
		private readonly WinForms.Form form;
		internal Window(WinForms.Form f) { form = f; }
		public IntPtr Handle => form.Handle;
	}

	public class Pane
	{
		private readonly WinForms.ToolStripStatusLabel label;
		internal Pane(WinForms.ToolStripStatusLabel l) { label = l; }
		public string Text { get => label.Text; set => label.Text = value; }
	}

	public class PaneCollection : IEnumerable
	{
		internal readonly List<Pane> Items = new List<Pane>();
		public Pane this[int i] => Items[i];
		public IEnumerator GetEnumerator() => Items.GetEnumerator();
	}

	public class StatusBar
	{
		public PaneCollection Panes { get; } = new PaneCollection();
		public void Update() { }
	}

	public enum StateEventIndex { Show = 0, Hide = 1 }

	public class PaletteSetStateEventArgs : EventArgs
	{
		internal PaletteSetStateEventArgs(StateEventIndex s) { NewState = s; }
		public StateEventIndex NewState { get; }
	}
	public delegate void PaletteSetStateEventHandler(object sender, PaletteSetStateEventArgs e);

	public class Palette
	{
		internal Palette(string name) { Name = name; }
		public string Name { get; set; }
	}

	/// <summary>A tool window owned by the main window, holding the palette's control.</summary>
	public class PaletteSet : IDisposable
	{
		private bool hiding;

		public PaletteSet(string name, Guid id)
		{
			Standin.CadHost.Start();
			ToolWindow = new WinForms.Form
			{
				Text = name, FormBorderStyle = WinForms.FormBorderStyle.SizableToolWindow, ShowInTaskbar = false,
				Size = new Size(760, 560), StartPosition = WinForms.FormStartPosition.Manual
			};
			ToolWindow.FormClosing += (s, e) =>
			{
				if (e.CloseReason != WinForms.CloseReason.UserClosing || Standin.CadHost.Closing) return;
				e.Cancel = true;
				Visible = false;
			};
			Standin.CadHost.PaletteSets.Add(this);
		}

		internal WinForms.Form ToolWindow { get; }
		public string Name { get => ToolWindow.Text; set => ToolWindow.Text = value; }
		public Size MinimumSize { get => ToolWindow.MinimumSize; set => ToolWindow.MinimumSize = value; }
		public bool KeepFocus { get; set; }
		public event PaletteSetStateEventHandler StateChanged;

		/// <summary>The control fills the tool window (the plug-in adds one palette).</summary>
		public Palette Add(string name, WinForms.Control control)
		{
			control.Dock = WinForms.DockStyle.Fill;
			ToolWindow.Controls.Add(control);
			return new Palette(name);
		}

		/// <summary>Shows or hides the tool window; StateChanged follows (Show or Hide).</summary>
		public bool Visible
		{
			get => ToolWindow.Visible;
			set
			{
				if (value == ToolWindow.Visible || hiding) return;
				WinForms.Form owner = Standin.CadHost.MainForm;
				if (value && owner != null && ToolWindow.Owner == null)
				{
					ToolWindow.Owner = owner;
					ToolWindow.Location = new Point(Math.Max(0, owner.Right - ToolWindow.Width - 20), owner.Top + 80);
				}
				hiding = !value;
				try { if (value) ToolWindow.Show(); else ToolWindow.Hide(); } finally { hiding = false; }
				Standin.CadHost.Raise(StateChanged, this, new PaletteSetStateEventArgs(value ? StateEventIndex.Show : StateEventIndex.Hide));
			}
		}

		public void Dispose() { Standin.CadHost.PaletteSets.Remove(this); ToolWindow.Dispose(); }
	}
}
