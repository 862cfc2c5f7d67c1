// Test harness: every test runs on one UI thread, where the stand-in host lives and the plug-in
// is loaded once, as the host does. Message boxes are closed and recorded; other modal windows
// are answered by the test's own handler.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Orbit.Utils;
using Standin;
using Xunit;
using Xunit.Abstractions;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCollectionOrderer("Orbit.Tests.SwitchingLast", "Orbit.AMAP.Tests")]

namespace Orbit.Tests
{
	public class SwitchingLast : ITestCollectionOrderer
	{
		public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> collections) =>
			collections.OrderBy(c => c.DisplayName.Contains("DrawingSwitch")).ThenBy(c => c.DisplayName);
	}

	internal static class Ui
	{
		internal static readonly string Bin = Path.GetDirectoryName(typeof(Ui).Assembly.Location);
		internal static readonly string DataHome = Path.Combine(Path.GetTempPath(), "orbit-tests-" + Guid.NewGuid().ToString("N"));
		internal static readonly List<string> Messages = new List<string>();
		internal static Func<Form, bool> Modal;

		private static readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
		private static Thread thread;
		private static int unanswered;

		/// <summary>Runs the action on the UI thread and rethrows what it throws.</summary>
		internal static void Run(Action action)
		{
			lock (work)
			{
				if (thread == null)
				{
					// The plug-in's settings, log and customization files go to a fresh folder.
					Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataHome);
					thread = new Thread(Loop) { IsBackground = true };
					thread.SetApartmentState(ApartmentState.STA);
					thread.Start();
				}
			}
			Exception error = null;
			ManualResetEventSlim done = new ManualResetEventSlim();
			work.Add(() =>
			{
				try { action(); }
				catch (Exception e) { error = e; }
				finally { Modal = null; done.Set(); }
			});
			if (!done.Wait(TimeSpan.FromMinutes(2)))
				throw new TimeoutException("UI thread did not finish");
			if (error != null)
				ExceptionDispatchInfo.Capture(error).Throw();
		}

		private static void Loop()
		{
			CadHost.Start();
			System.Windows.Forms.Timer modalTimer = new System.Windows.Forms.Timer { Interval = 50 };
			modalTimer.Tick += (s, e) => AnswerModal();
			modalTimer.Start();
			CadHost.NetLoad(Path.Combine(Bin, "Orbit.AMAP.dll"));
			CadHost.Pump();
			CadHost.RunScript(Path.Combine(Bin, "sample", "street.scr"));
			CadHost.Pump();
			while (true)
			{
				if (work.TryTake(out Action action, 10))
					action();
				else
					Application.DoEvents();
			}
		}

		private static void AnswerModal()
		{
			foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
			{
				if (form.GetType().Name == "MessageBoxForm")
				{
					FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
					Messages.Add(text?.GetValue(form) as string ?? form.Text);
					form.Close();
				}
				else if (form.Modal && Modal != null && Modal(form))
				{
					Modal = null;
					unanswered = 0;
				}
				else if (form.Modal && unanswered++ > 20)
				{
					// A dialog the test did not expect is cancelled, so the run goes on.
					Messages.Add("unanswered " + form.Name);
					form.DialogResult = DialogResult.Cancel;
					unanswered = 0;
				}
			}
		}

		/// <summary>Types a command line and waits until the host and the client's events have run.</summary>
		internal static void Command(string line)
		{
			CadHost.Input(line + "\n");
			Settle();
		}

		internal static void Settle()
		{
			for (int i = 0; i < 5; i++)
			{
				CadHost.Pump();
				Application.DoEvents();
			}
		}

		internal static OrbitWebClient Client => Common.OrbitPanoControl.OrbitWebClient;

		internal static Control ViewerPanel(string id) => Find<Control>(Client, "viewer" + id);

		internal static void Click(Control parent, string button)
		{
			Find<Button>(parent, button).PerformClick();
			Settle();
		}

		internal static void CloseViewers()
		{
			foreach (string id in Client.GetPanorama().GetViewerIds())
				Click(ViewerPanel(id), "closeButton");
		}

		/// <summary>Measures in viewer 1: mode point, line or area, points as "x y z" lines.</summary>
		internal static void Measure(string mode, params string[] points)
		{
			Control viewer = ViewerPanel("1");
			ComboBox modeBox = Find<ComboBox>(viewer, "measureModeBox");
			modeBox.SelectedItem = modeBox.Items.Cast<object>().First(i => i.ToString() == mode);
			Find<TextBox>(viewer, "measurePointsBox").Text = string.Join("\r\n", points);
			Click(viewer, "measureButton");
		}

		/// <summary>The transient primitives of one kind of drawable, painted now.</summary>
		internal static List<Primitive> Drawn<T>() => CadHost.PaintNow().Where(p => p.Drawable is T).ToList();

		/// <summary>Answers a dialog: picks the item in the named drop-down and clicks the button.</summary>
		internal static Func<Form, bool> Choose(string combo, string item, string button) => form =>
		{
			ComboBox box = form.Controls.Find(combo, true).OfType<ComboBox>().FirstOrDefault();
			if (box == null) return false;
			box.SelectedItem = item;
			Button click = form.Controls.Find(button, true).OfType<Button>().First();
			// Clicked after this timer tick, so a message box it shows is answered too.
			form.BeginInvoke(new Action(click.PerformClick));
			return true;
		};

		/// <summary>Answers a save-file dialog with a path.</summary>
		internal static Func<Form, bool> SaveAs(string path) => form =>
		{
			List<Control> all = new List<Control>();
			Action<Control> walk = null;
			walk = c => { foreach (Control x in c.Controls) { all.Add(x); walk(x); } };
			walk(form);
			Control name = all.FirstOrDefault(c => c.GetType() == typeof(ComboBox) && !c.Text.Contains("(*."));
			Button save = all.OfType<Button>().FirstOrDefault(b => b.Text.Replace("&", "") == "Save");
			if (name == null || save == null) return false;
			name.Text = path;
			form.BeginInvoke(new Action(save.PerformClick));
			return true;
		};

		internal static T Find<T>(Control parent, string name) where T : Control
		{
			return (T)parent.Controls.Find(name, true).First();
		}

		internal static string LastMessage()
		{
			return Messages.Count == 0 ? null : Messages[Messages.Count - 1];
		}

		/// <summary>Opens the palette and signs in to the sample publication, behind a licence
		/// the test grants itself (the stand-in's check always refuses).</summary>
		internal static OrbitWebClient SignIn()
		{
			if (Common.OrbitPanoControl == null || !MyCommands.my_ps.Visible)
				Command("OSHOWPANOWIN");
			Common.OrbitPanoControl.orbitReady = true;
			OrbitWebClient client = Common.OrbitPanoControl.OrbitWebClient;
			if (!Common.OrbitPanoControl.publicationLoaded || Find<Control>(client, "loginPanel").Visible)
			{
				client.SignIn(Path.Combine(Bin, "sample"), "user", "secret", "street");
				Settle();
			}
			return client;
		}
	}
}
