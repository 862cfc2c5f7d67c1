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

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Orbit.Tests
{
    internal static class Ui
    {
        internal static readonly string Bin = Path.GetDirectoryName(typeof(Ui).Assembly.Location);
        internal static readonly string DataHome = Path.Combine(Path.GetTempPath(), "orbit-tests-" + Guid.NewGuid().ToString("N"));
        internal static readonly List<string> Messages = new List<string>();
        internal static Func<Form, bool> Modal;

        private static readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
        private static Thread thread;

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
            if (!done.Wait(TimeSpan.FromMinutes(3)))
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
                }
            }
        }

        /// <summary>Types a command line and waits until the host has run it.</summary>
        internal static void Command(string line)
        {
            CadHost.Input(line + "\n");
            CadHost.Pump();
        }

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
            if (!Common.OrbitPanoControl.publicationLoaded)
            {
                client.SignIn(Path.Combine(Bin, "sample"), "user", "secret", "street");
                CadHost.Pump();
            }
            return client;
        }
    }
}
