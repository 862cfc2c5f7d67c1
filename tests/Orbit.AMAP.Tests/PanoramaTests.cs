/*
 * Drives the panorama palette by sending commands through Ui.Command inside Ui.Run, then checks
 * what they leave behind: state on Common.OrbitPanoControl, the viewers of the web client, the
 * viewing-cone shapes drawn by the FOVs layer, and a saved file. Every test but the first calls
 * Ui.SignIn and Ui.CloseViewers first, so picks start with no viewer open. Points are
 * easting,northing pairs, and a drag's direction is read as a bearing clockwise from north.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Orbit.Utils;
using Standin;
using Xunit;

namespace Orbit.Tests
{
	public class PanoramaTests
	{
		/// <summary>Picks a point and drags to a second one, as OGETPANO asks.</summary>
		private static void Pick(string point, string dragTo)
		{
			// Set false on every call, so each pick starts with the flag cleared whatever an
			// earlier command left.
			Common.NewPanoWindow = false;
			Ui.Command("OGETPANO " + point + " " + dragTo);
		}

		[Fact]
		public void PaletteShowsTheClientAndSigningInLoadsOnlyAnExistingPublication()
		{
			Ui.Run(() =>
			{
				Ui.Command("OSHOWPANOWIN");
				Assert.True(MyCommands.my_ps.Visible);
				Assert.Same(Common.OrbitPanoControl.OrbitWebClient, Ui.Client);
				Common.OrbitPanoControl.orbitReady = true;

				// The sample folder with publication "nowhere" must leave publicationLoaded false
				// and report the missing publication. Settle runs before the checks so the result
				// has arrived.
				Ui.Client.SignIn(Path.Combine(Ui.Bin, "sample"), "user", "secret", "nowhere");
				Ui.Settle();
				Assert.False(Common.OrbitPanoControl.publicationLoaded);
				Assert.StartsWith("The publication you want to load does not exist", Ui.LastMessage());

				Ui.SignIn();
				Assert.True(Common.OrbitPanoControl.publicationLoaded);
				Assert.Equal("32631", Ui.Client.GetCRS());

				// OLOGIN with the palette open goes back to the login panel.
				Ui.Command("OLOGIN");
				Assert.True(Ui.Find<Control>(Ui.Client, "loginPanel").Visible);
			});
		}

		[Fact]
		public void PickAndDragOpenAViewerAtTheNearestPhotoThenASecondPickTurnsIt()
		{
			Ui.Run(() =>
			{
				Ui.SignIn();
				Ui.CloseViewers();
				Pick("549031,5655601", "549031,5655641");
				PanoramaViewer viewer = Ui.Client.GetPanorama().GetViewer("1");
				Assert.Equal("cam1/0004", viewer.GetPhoto().PhotoId);
				// This drag keeps x at 549031 and raises y by 40, so it points due north and the
				// pan is 0.
				Assert.Equal(0, viewer.GetPan(), 6);
				// The drag leaves the drawing unlocked.
				Assert.Equal(Autodesk.AutoCAD.ApplicationServices.DocumentLockMode.NotLocked,
					Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.LockMode());

				// Dragging south-east: 135 degrees clockwise from north.
				Pick("549071,5655599", "549081,5655589");
				// The second pick reuses viewer 1 rather than opening another. The drag of x +10,
				// y −10 points south-east, giving 135.
				Assert.Single(Ui.Client.GetPanorama().GetViewerIds());
				Assert.Equal("cam1/0008", viewer.GetPhoto().PhotoId);
				Assert.Equal(135, viewer.GetPan(), 6);
				// Common.angle carries the same bearing as the viewer's pan.
				Assert.Equal(135, Common.angle, 6);

				// Escape at the point prompt leaves the viewer and the bearing as they are.
				Ui.Command("OGETPANO \x03");
				Assert.Equal("cam1/0008", viewer.GetPhoto().PhotoId);
				Assert.Equal(135, Common.angle, 6);
			});
		}

		[Fact]
		public void ViewingConeFollowsPanFovAndClose()
		{
			Ui.Run(() =>
			{
				Ui.SignIn();
				Ui.CloseViewers();
				// The drag is x +10 with y unchanged, so the pointer runs east along y 5655600.
				Pick("549050,5655600", "549060,5655600");
				var cone = Ui.Drawn<Orbit.CustomLayers.FOVs>();
				// FOV 60: 25 inner and 25 outer arc points and the closing point.
				Assert.Equal(51, cone.Single(p => p.Kind == "Polygon").Points.Length);
				Assert.Equal("1", cone.Single(p => p.Kind == "Text").Text);
				var pointer = cone.Where(p => p.Kind == "Polyline").Single(p => p.Points.Length == 2).Points;
				Assert.True(pointer[1].X > pointer[0].X && Math.Abs(pointer[1].Y - 5655600) < 1e-6);

				Control panel = Ui.ViewerPanel("1");
				Ui.Click(panel, "panRightButton");
				Ui.Click(panel, "fovInButton");
				cone = Ui.Drawn<Orbit.CustomLayers.FOVs>();
				// After fovInButton the polygon has 43 points instead of 51.
				Assert.Equal(43, cone.Single(p => p.Kind == "Polygon").Points.Length);
				pointer = cone.Where(p => p.Kind == "Polyline").Single(p => p.Points.Length == 2).Points;
				// Atan2 takes x first, which gives a bearing clockwise from north. One
				// panRightButton click moves it from 90 to 105.
				double bearing = Math.Atan2(pointer[1].X - pointer[0].X, pointer[1].Y - pointer[0].Y) * 180 / Math.PI;
				Assert.Equal(105, bearing, 6);

				Ui.Click(panel, "closeButton");
				// Closing the viewer clears every FOVs shape.
				Assert.Empty(Ui.Drawn<Orbit.CustomLayers.FOVs>());
			});
		}

		[Fact]
		public void SnapshotIsSavedAsJpeg()
		{
			Ui.Run(() =>
			{
				Ui.SignIn();
				Ui.CloseViewers();
				Pick("549010,5655600", "549010,5655610");
				string file = Path.Combine(Ui.DataHome, "snapshot.jpg");
				// Ui.Modal is set before the click, so it is in place when snapshotButton runs.
				Ui.Modal = Ui.SaveAs(file);
				Ui.Click(Ui.ViewerPanel("1"), "snapshotButton");
				// The format is checked through the RawFormat GUID, not the file extension.
				using (Image image = Image.FromFile(file))
					Assert.Equal(System.Drawing.Imaging.ImageFormat.Jpeg.Guid, image.RawFormat.Guid);
			});
		}
	}
}
