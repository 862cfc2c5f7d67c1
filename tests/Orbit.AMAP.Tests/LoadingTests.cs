/*
 * Checks what loading the plug-in leaves behind and how OCUI repairs it. Both tests run inside
 * Ui.Run on the shared UI thread, where the plug-in was already loaded and the sample script
 * already ran. They first read the extracted files, the TRUSTEDPATHS variable and the menu that
 * loading produced. Then they call Initialize, Terminate or OCUI again to see what a repeat does.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autodesk.AutoCAD.Runtime;
using Standin;
using Xunit;
using Core = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace Orbit.Tests
{
	public class LoadingTests
	{
		private static string OrbitFolder => Path.Combine(Ui.DataHome, "Orbit", "Orbit for Autodesk");

		private static ToolStripMenuItem OrbitMenu() =>
			CadHost.MainForm.MainMenuStrip.Items.OfType<ToolStripMenuItem>().FirstOrDefault(m => m.Text == "Orbit Mobile Mapping");

		[Fact]
		public void LoadingExtractsSettingsTrustsFolderOnceAndBuildsMenuOnFirstIdle()
		{
			Ui.Run(() =>
			{
				foreach (string f in new[] { "log4net.config", "Orbit.AMAP.dll", "Orbit.AMAP.dll.config" })
					Assert.True(File.Exists(Path.Combine(OrbitFolder, f)), f);
				Assert.Contains("<add key=\"distance\" value=\"50\" />", File.ReadAllText(Path.Combine(OrbitFolder, "Orbit.AMAP.dll.config")));

				// A second initialisation finds the folder already trusted.
				((IExtensionApplication)new MyPlugin()).Initialize();
				CadHost.Pump();
				// Semicolons on both ends let the first and last entries split out like any middle
				// one, so Assert.Single catches a duplicate of Ui.Bin anywhere in the list.
				string trusted = ";" + Core.GetSystemVariable("TRUSTEDPATHS") + ";";
				Assert.Single(trusted.Split(';'), p => p == Ui.Bin);

				// A single entry without a trailing separator stays apart from the plug-in's folder.
				Core.SetSystemVariable("TRUSTEDPATHS", "/opt/other");
				((IExtensionApplication)new MyPlugin()).Initialize();
				CadHost.Pump();
				// A separator is added before the plug-in's folder and one after it, giving
				// "/opt/other;" followed by Ui.Bin and a final ";".
				Assert.Equal("/opt/other;" + Ui.Bin + ";", Core.GetSystemVariable("TRUSTEDPATHS"));

				// Unloading before any overlay dialog was made.
				AddLayer2PanoUI dialog = MyPlugin.l2p;
				// The finally puts the dialog back even if Terminate throws, so later tests still
				// find MyPlugin.l2p as it was.
				MyPlugin.l2p = null;
				try { ((IExtensionApplication)new MyPlugin()).Terminate(); }
				finally { MyPlugin.l2p = dialog; }

				ToolStripMenuItem menu = OrbitMenu();
				Assert.NotNull(menu);
				string[] items = menu.DropDownItems.Cast<ToolStripItem>().Select(i => i.Text).ToArray();
				Assert.Equal(7, items.Length);
				Assert.Contains("Show/hide photo positions on map", items);
				Assert.Contains("OShowPanoWin", items);
				Assert.Equal(7, CadHost.Toolbar.Items.Count);
			});
		}

		[Fact]
		public void OcuiRebuildsTheMissingPartialFileAndMenu()
		{
			Ui.Run(() =>
			{
				string cui = Path.Combine(OrbitFolder, "cui", "Orbit.cuix");
				Assert.True(File.Exists(cui));
				File.Delete(cui);
				Ui.Command("OCUI");
				Assert.True(File.Exists(cui));
				Assert.Equal(7, OrbitMenu().DropDownItems.Count);

				// The file loaded from another folder is unloaded by its group, not its base name.
				string old = Path.Combine(Ui.DataHome, "old", "Orbit.cuix");
				Directory.CreateDirectory(Path.GetDirectoryName(old));
				File.Copy(cui, old, true);
				// One input carries both commands, split by the newline: the menu group is
				// unloaded, then a copy of the file is loaded from a folder other than
				// OrbitFolder.
				Ui.Command("MENUUNLOAD Orbit_Mobile_Mapping\nCUILOAD \"" + old + "\"");
				Ui.Command("OCUI");
				Assert.Single(CadHost.MainForm.MainMenuStrip.Items.OfType<ToolStripMenuItem>(), m => m.Text == "Orbit Mobile Mapping");
			});
		}
	}
}
