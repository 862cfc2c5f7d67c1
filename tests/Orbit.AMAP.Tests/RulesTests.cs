/*
 * Checks the command and configuration rules: the help target, the FOV colour, the distance
 * setting, converting a drag angle to a bearing, and the viability checks that gate the panorama
 * commands. Tests that change a config key or Common.OrbitPanoControl put it back in a finally
 * block, so later tests see the usual values. Only the angle test calls its method directly,
 * without Ui.Run.
 */
using System;
using System.IO;
using System.Threading;
using Orbit.Utils;
using Xunit;

namespace Orbit.Tests
{
	public class RulesTests
	{
		[Fact]
		public void HelpOpensTheSettingsUrlOrReportsError14()
		{
			Ui.Run(() =>
			{
				string marker = Path.Combine(Ui.DataHome, "help-opened");
				string help = Path.Combine(Ui.DataHome, "help.sh");
				// The help target is a script that creates a marker file, so the test can see that
				// OHELP launched it.
				File.WriteAllText(help, "#!/bin/sh\ntouch '" + marker + "'\n");
				// chmod is waited for so the script is executable before OHELP runs it.
				System.Diagnostics.Process.Start("chmod", "+x '" + help + "'").WaitForExit();
				try
				{
					Config.SetConfigKey("helpURL", "");
					Ui.Command("OHELP");
					Assert.Equal("ERROR 14: Could not open Orbit Mobile Mapping help", Ui.LastMessage());

					Config.SetConfigKey("helpURL", help);
					Ui.Command("OHELP");
					// Polls up to 100 times at 50 ms, about 5 seconds, because the script runs in
					// its own process.
					for (int i = 0; i < 100 && !File.Exists(marker); i++) Thread.Sleep(50);
					Assert.True(File.Exists(marker));
				}
				finally
				{
					Config.SetConfigKey("helpURL", "");
				}
			});
		}

		[Fact]
		public void FovColourComesFromTheFirstLabelOrTheDefault()
		{
			Ui.Run(() =>
			{
				Ui.SignIn();
				Config.GetFovColor();
				// While signed in, the colour is 255,128,0. With OrbitPanoControl null, it falls
				// back to 34,71,148.
				Assert.Equal(new byte[] { 255, 128, 0 }, new[] { Config.fovR, Config.fovG, Config.fovB });
				PanoWindow panel = Common.OrbitPanoControl;
				try
				{
					Common.OrbitPanoControl = null;
					Config.GetFovColor();
					Assert.Equal(new byte[] { 34, 71, 148 }, new[] { Config.fovR, Config.fovG, Config.fovB });
				}
				finally
				{
					Common.OrbitPanoControl = panel;
					// Recomputed after the panel is restored, so fovR, fovG and fovB match it
					// again.
					Config.GetFovColor();
				}
			});
		}

		[Fact]
		public void DistanceSettingParsesOrFallsBackTo50()
		{
			Ui.Run(() =>
			{
				try
				{
					// "25" parses to 25, while "far" and an empty value both give 50.
					Config.SetConfigKey("distance", "25");
					Assert.Equal(25, Config.GetDistance());
					Config.SetConfigKey("distance", "far");
					Assert.Equal(50, Config.GetDistance());
					Config.SetConfigKey("distance", "");
					Assert.Equal(50, Config.GetDistance());
				}
				finally
				{
					Config.SetConfigKey("distance", "50");
				}
			});
		}

		[Fact]
		public void DragAngleBecomesABearingClockwiseFromNorth()
		{
			// These three cases fit 90 minus the angle in degrees, wrapped into 0..360. For π that
			// is 90 − 180 = −90, which becomes 270.
			Assert.Equal(90, MouseEvents.changeAngle(0), 9);
			Assert.Equal(0, MouseEvents.changeAngle(Math.PI / 2), 9);
			Assert.Equal(270, MouseEvents.changeAngle(Math.PI), 9);
		}

		[Fact]
		public void ViabilityNeedsAReadyClientWithAPublicationOrStoredCredentials()
		{
			Ui.Run(() =>
			{
				Ui.SignIn();
				PanoWindow panel = Common.OrbitPanoControl;
				try
				{
					panel.publicationLoaded = false;
					// With no publication, OPANOPOS reports the missing publication, while
					// OLAYER2PANO and OMEAS2LAYER report a missing panorama.
					Ui.Command("OPANOPOS");
					Assert.Equal("It is required to have an opened publication to run this tool", Ui.LastMessage());
					Ui.Command("OLAYER2PANO");
					Assert.Equal("It is required to have an opened panorama to run this tool", Ui.LastMessage());
					Ui.Command("OMEAS2LAYER");
					Assert.Equal("It is required to have an opened panorama to run this tool", Ui.LastMessage());
					panel.publicationLoaded = true;

					// With a publication but no viewer, OLAYER2PANO has nothing to overlay.
					Ui.CloseViewers();
					// Cleared so that LastMessage comes from this run of OLAYER2PANO, not the
					// earlier one.
					Ui.Messages.Clear();
					Ui.Command("OLAYER2PANO");
					Assert.Equal("It is required to have an opened panorama to run this tool", Ui.LastMessage());

					// Without a panel, the stored server, user and password decide.
					Common.OrbitPanoControl = null;
					// With no panel and empty keys the check fails. Setting serverUrl, username
					// and password makes it pass.
					Assert.False(Common.CheckPanoramaViability());
					Config.SetConfigKey("serverUrl", "folder");
					Config.SetConfigKey("username", "user");
					Config.SetConfigKey("password", "secret");
					Assert.True(Common.CheckPanoramaViability());
				}
				finally
				{
					Common.OrbitPanoControl = panel;
					panel.publicationLoaded = true;
					foreach (string key in new[] { "serverUrl", "username", "password" })
						Config.SetConfigKey(key, "");
				}
			});
		}
	}
}
