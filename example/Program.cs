// The host's part, done the shortest way: starts the stand-in CAD host's window, loads the
// plug-in (Orbit.AMAP.dll beside this program) as NETLOAD does, runs the drawing script given on
// the command line, if any, and runs the message loop.
using System;
using System.IO;
using Standin;

static class Program
{
	[STAThread]
	static void Main(string[] args)
	{
		CadHost.Start();
		CadHost.NetLoad(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Orbit.AMAP.dll"));
		if (args.Length > 0)
			CadHost.RunScript(args[0]);
		System.Windows.Forms.Application.Run(CadHost.MainForm);
	}
}
