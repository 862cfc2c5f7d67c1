/*
 * Tests that switch the active drawing (new, open, close, or a change of active document) run
 * inside Ui.Run. They check that the plug-in's overlays, map layers, overlay dialogs and sign-in
 * are taken down each time. They also check that positions still convert when the drawing's CRS
 * differs from the publication's. Expected positions are worked out separately with ProjNET from a
 * point in UTM zone 31 north, then compared with what the plug-in drew or sent. Each test closes
 * the drawings it opened, so the first drawing, in EPSG 32631, is active again at the end.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.AutoCAD.DatabaseServices;
using Orbit.CustomLayers;
using Orbit.Utils;
using ProjNet.CoordinateSystems;
using ProjNet.CoordinateSystems.Transformations;
using Standin;
using Xunit;
using Core = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace Orbit.Tests
{
	/// <summary>Tests that open or close drawings. They run last: each drawing switch takes the
	/// overlays, the map layers and the sign-in down.</summary>
	public class DrawingSwitchTests
	{
		/// <summary>
		/// A new ProjNET transformation is built on each call, and only x and y go in, so the
		/// result has two values; it serves as a reference that does not depend on the plug-in's
		/// own CRS code.
		/// </summary>
		private static double[] Convert(CoordinateSystem from, CoordinateSystem to, double x, double y) =>
			new CoordinateTransformationFactory().CreateFromCoordinateSystems(from, to).MathTransform.Transform(new[] { x, y });

		private static readonly CoordinateSystem Utm31 = ProjectedCoordinateSystem.WGS84_UTM(31, true);

		/// <summary>
		/// Round-trip "R" formatting with the invariant culture makes the "x,y" text typed into a
		/// command equal the computed double to the last digit.
		/// </summary>
		private static string Text(double[] p) => p[0].ToString("R", CultureInfo.InvariantCulture) + "," + p[1].ToString("R", CultureInfo.InvariantCulture);

		[Fact]
		public void ADrawingInAnotherCrsConvertsPicksPositionsAndOverlaysBothWays()
		{
			Ui.Run(() =>
			{
				// Photo 4 sits at 549030,5655600 in zone 31; here it is moved into Web Mercator,
				// the CRS that MAPCSASSIGN 3857 gives the new drawing, and north lies 15 units
				// straight north of it.
				double[] photo4 = Convert(Utm31, ProjectedCoordinateSystem.WebMercator, 549030, 5655600);
				double[] north = { photo4[0], photo4[1] + 15 };
				try
				{
					Ui.Command("QNEW\nMAPCSASSIGN 3857");
					Ui.SignIn();
					// The publication is in 32631, the drawing in 3857: the client works in 4326.
					Assert.Equal("4326", Ui.Client.GetCRS());

					Ui.CloseViewers();
					Common.NewPanoWindow = false;
					// The first point is 1 unit north of photo 4, and the test expects viewer 1 to
					// load cam1/0004; the second point lies due north, and the test expects a pan
					// of 0 to three decimals.
					Ui.Command("OGETPANO " + Text(new[] { photo4[0], photo4[1] + 1 }) + " " + Text(north));
					Assert.Equal("cam1/0004", Ui.Client.GetPanorama().GetViewer("1").GetPhoto().PhotoId);
					Assert.Equal(0, Ui.Client.GetPanorama().GetViewer("1").GetPan(), 3);

					MapTests.ZoomToScale(1000, Text(photo4));
					Ui.Command("OPANOPOS");
					var circles = Ui.Drawn<PhotoPositions>().Where(p => p.Kind == "Circle").ToList();
					// A tolerance of 0.01 map units in 3857 allows for the round trip through the
					// client's CRS.
					Assert.Contains(circles, c => Math.Abs(c.Points[0].X - photo4[0]) < 0.01 && Math.Abs(c.Points[0].Y - photo4[1]) < 0.01);

					Ui.Command("-LAYER Far 1\nPOINT " + Text(north) + "\n-LAYER 0 7");
					Ui.Modal = Ui.Choose("overlayComboBox", "Far", "overlayButton");
					Ui.Command("OLAYER2PANO");
					StandinLayer layer = Ui.Client.GetStandinLayers()["Far_Point"];
					Assert.Equal("EPSG:4326", layer.Srs[0]);
					double[] lonLat = Convert(ProjectedCoordinateSystem.WebMercator, GeographicCoordinateSystem.WGS84, north[0], north[1]);
					// Trimming the letters, spaces and parentheses of a point WKT leaves "lon lat
					// ..."; the first two values are compared, to nine decimals, with the
					// separately computed lon/lat.
					double[] sent = layer.Wkt[0].Trim('M', 'U', 'L', 'T', 'I', 'P', 'O', 'N', 'Z', ' ', '(', ')').Split(' ').Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray();
					Assert.Equal(lonLat[0], sent[0], 9);
					Assert.Equal(lonLat[1], sent[1], 9);
				}
				finally
				{
					Ui.Command("CLOSE");
				}
				// After CLOSE, the earlier drawing is active again, and its CRS reads 32631.
				Assert.Equal(32631, new CRS().GetCRS());
			});
		}

		/// <summary>Viewer, positions, cone, measurement and an overlay, all shown.</summary>
		private static void ShowEverything(string layer = "Poles")
		{
			MapTests.OpenViewer();
			MapTests.ZoomToScale(1000);
			Ui.Command("OPANOPOS");
			if (Ui.Drawn<PhotoPositions>().Count == 0)
				Ui.Command("OPANOPOS");
			Ui.Measure("point", "549020 5655610 10");
			Ui.Modal = Ui.Choose("overlayComboBox", layer, "overlayButton");
			Ui.Command("OLAYER2PANO");
			Assert.NotEmpty(Ui.Drawn<FOVs>());
			Assert.NotNull(Utils.CustomLayers.Measurements);
			Assert.Contains(layer + "_Point", Ui.Client.GetStandinLayers().Keys);
		}

		private static void AssertTakenDown()
		{
			// FOVs and PhotoPositions are private statics, so they are read by reflection; they,
			// Measurements, the orbit layers and the pushed "_Point" layers must all be gone, and
			// the login panel must show again.
			var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static;
			Assert.Null(typeof(Utils.CustomLayers).GetField("FOVs", flags).GetValue(null));
			Assert.Null(typeof(Utils.CustomLayers).GetField("PhotoPositions", flags).GetValue(null));
			Assert.Null(Utils.CustomLayers.Measurements);
			Assert.Empty(Common.orbitLayers);
			Assert.DoesNotContain(Ui.Client.GetStandinLayers().Keys, k => k.EndsWith("_Point"));
			Assert.True(Ui.Find<System.Windows.Forms.Control>(Ui.Client, "loginPanel").Visible);
		}

		/// <summary>How many overlay dialog handlers the drawing's appends reach.</summary>
		private static int Handlers(Database db) =>
			((Delegate)typeof(Database).GetField("ObjectAppended", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(db))
				.GetInvocationList().Count(d => d.Target is AddLayer2PanoUI);

		[Fact]
		public void NewOpenCloseAndSwitchingDrawingsTakeTheMapLayersDown()
		{
			Ui.Run(() =>
			{
				string script = Path.Combine(Ui.DataHome, "other.scr");
				// The script gives the opened drawing a layer Other with one point in it and
				// assigns 32631, so ShowEverything("Other") has a layer to overlay and the CRS
				// check can expect 32631.
				File.WriteAllText(script, "-LAYER Other 2\nPOINT 549010,5655610\nMAPCSASSIGN 32631\n");
				var drawing1 = Core.DocumentManager.MdiActiveDocument;
				ShowEverything();
				Ui.Command("QNEW");
				AssertTakenDown();
				Ui.Command("CLOSE");

				ShowEverything();
				Ui.Command("OPEN \"" + script + "\"");
				AssertTakenDown();
				var other = Core.DocumentManager.MdiActiveDocument;
				Assert.Equal(32631, new CRS().GetCRS());

				// CLOSE of a drawing with everything shown.
				ShowEverything("Other");
				Ui.Command("CLOSE");
				AssertTakenDown();
				Assert.Same(drawing1, Core.DocumentManager.MdiActiveDocument);

				// Switching drawings: the overlay dialog is made anew for the activated drawing.
				ShowEverything();
				// The handler count is taken before the switch; it is compared after switching
				// away and back, which must add no handler.
				int handlers = Handlers(drawing1.Database);
				AddLayer2PanoUI before = MyPlugin.l2p;
				Ui.Command("QNEW");
				var spare = Core.DocumentManager.MdiActiveDocument;
				// Setting MdiActiveDocument activates drawing1 again; Ui.Settle lets the
				// activation's handling run before the new dialog is checked.
				Core.DocumentManager.MdiActiveDocument = drawing1;
				Ui.Settle();
				Assert.NotSame(before, MyPlugin.l2p);
				AssertTakenDown();
				Core.DocumentManager.MdiActiveDocument = spare;
				Ui.Command("CLOSE");
				Assert.Same(drawing1, Core.DocumentManager.MdiActiveDocument);
				// The former dialogs let the drawing go: switching there and back adds no handler.
				Assert.Equal(handlers, Handlers(drawing1.Database));
			});
		}

		[Fact]
		public void CrsCodesAndPointConversions()
		{
			Ui.Run(() =>
			{
				Ui.SignIn();
				// One CRS instance is used across drawings: its GetCRS follows the active drawing
				// (32631, then -1, then 3857).
				CRS crs = new CRS();
				Assert.Equal(32631, crs.GetCRS());
				double[] lonLat = crs.TransformPointAtoO(new double[] { 549030, 5655600, 10 });
				double[] expected = Convert(Utm31, GeographicCoordinateSystem.WGS84, 549030, 5655600);
				Assert.Equal(expected[0], lonLat[0], 9);
				Assert.Equal(expected[1], lonLat[1], 9);
				// z passes through unchanged: 10 goes in and 10 comes out.
				Assert.Equal(10, lonLat[2]);

				// The client works in the drawing's CRS, so OtoA hands back a copy.
				double[] same = crs.TransformPointOtoA(new double[] { 1, 2 });
				Assert.Equal(new double[] { 1, 2 }, same);

				try
				{
					Ui.Command("QNEW");
					// The new drawing has no CRS assigned yet, so GetCRS gives -1.
					Assert.Equal(-1, crs.GetCRS());
					// With no CRS, AtoO hands back a copy, as OtoA does.
					Assert.Equal(new double[] { 1, 2, 3 }, crs.TransformPointAtoO(new double[] { 1, 2, 3 }));
					Ui.Command("MAPCSASSIGN 3857");
					Assert.Equal(3857, crs.GetCRS());
					// The client is still in 32631 (no new sign-in), so OtoA converts 32631... as 4326.
					double[] merc = crs.TransformPointOtoA(new[] { expected[0], expected[1], 5 });
					// This converts back and checks the round trip against the lon/lat computed
					// first, to nine decimals.
					double[] back = crs.TransformPointAtoO(merc);
					Assert.Equal(expected[0], back[0], 9);
					Assert.Equal(expected[1], back[1], 9);
				}
				finally
				{
					Ui.Command("CLOSE");
				}
			});
		}
	}
}
