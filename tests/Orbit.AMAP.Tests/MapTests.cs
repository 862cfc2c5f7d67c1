/*
 * Checks what the plug-in draws on the map and what it saves into the drawing: photo positions by
 * zoom scale, measurements from viewer 1, and features from OMEAS2LAYER. The helpers set the view
 * through ZOOM and open viewer 1 at one photo. They read results back either as transient
 * primitives through Ui.Drawn or as database entities through Entities and Vertices. Every test
 * runs in Ui.Run and shares the drawing and sign-in with the other tests, so each one starts from
 * SignIn or OpenViewer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Orbit.CustomLayers;
using Orbit.Utils;
using Standin;
using Xunit;
using Core = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace Orbit.Tests
{
	public class MapTests
	{
		/// <summary>Centres the view on the street at the given map scale.</summary>
		internal static void ZoomToScale(double scale, string centre = "549050,5655600")
		{
			// perUnit is the scale CRS reports per unit of view height, and dividing the wanted
			// scale by it gives the ZOOM height. For example, 2000 at a VIEWSIZE of 100 gives 20,
			// so 1:1000 then asks for a height of 50.
			double perUnit = new CRS().GetScale() / (double)Core.GetSystemVariable("VIEWSIZE");
			Ui.Command("ZOOM C " + centre + " " + (scale / perUnit).ToString(System.Globalization.CultureInfo.InvariantCulture));
		}

		internal static void OpenViewer()
		{
			Ui.SignIn();
			// Closing every viewer first lets the tests address the one OGETPANO opens as viewer
			// 1.
			Ui.CloseViewers();
			Common.NewPanoWindow = false;
			Ui.Command("OGETPANO 549030,5655600 549030,5655610");
		}

		/// <summary>The entities of one DXF type on one layer, read in a transaction.</summary>
		internal static List<T> Entities<T>(string dxf, string layer) where T : Entity
		{
			var doc = Core.DocumentManager.MdiActiveDocument;
			// DXF group 0 filters on entity type and group 8 on layer name; a selection that does
			// not succeed, as when nothing matches, yields an empty list.
			PromptSelectionResult r = doc.Editor.SelectAll(new SelectionFilter(new[] { new TypedValue(0, dxf), new TypedValue(8, layer) }));
			if (r.Status != PromptStatus.OK) return new List<T>();
			using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
				return r.Value.GetObjectIds().Select(id => (T)tr.GetObject(id, OpenMode.ForRead)).ToList();
		}

		internal static List<Point3d> Vertices(Polyline3d polyline)
		{
			// Enumerating a Polyline3d yields its vertex ids; each is opened to take its Position,
			// in vertex order.
			using (Transaction tr = Core.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartTransaction())
				return polyline.Cast<ObjectId>().Select(id => ((PolylineVertex3d)tr.GetObject(id, OpenMode.ForRead)).Position).ToList();
		}

		/// <summary>How many of the plug-in's view-change handlers the drawing holds.</summary>
		internal static int Hooks(Document doc) =>
			((Delegate)typeof(Document).GetField("ViewChanged", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(doc))
				?.GetInvocationList().Count(d => d.Method.DeclaringType == typeof(Utils.CustomLayers)) ?? 0;

		[Fact]
		public void PhotoPositionsShowByScaleBandAndToggle()
		{
			Ui.Run(() =>
			{
				Ui.SignIn();
				// The sample publication with a second track, 10 km north of the street.
				string server = Path.Combine(Ui.DataHome, "server");
				Directory.CreateDirectory(server);
				// The copy gets one extra coverage line whose two points at northing 5665600 span
				// the same eastings as the street.
				File.WriteAllText(Path.Combine(server, "street.pub"), File.ReadAllText(Path.Combine(Ui.Bin, "sample", "street.pub"))
					+ "coverage|Street 2026|549000 5665600 10;549100 5665600 10\n");
				Ui.Client.SignIn(server, "user", "secret", "street");
				Ui.Settle();
				ZoomToScale(1000);
				Ui.Command("OPANOPOS");
				var circles = Ui.Drawn<PhotoPositions>().Where(p => p.Kind == "Circle").ToList();
				// Range(0, 11) gives the eastings 549000, 549010 and so on up to 549100, one
				// circle each, compared after sorting.
				Assert.Equal(Enumerable.Range(0, 11).Select(i => 549000.0 + 10 * i), circles.Select(c => c.Points[0].X).OrderBy(x => x));
				Assert.All(circles, c => Assert.Equal(5655600, c.Points[0].Y, 6));
				// Drawing the positions leaves the drawing unlocked.
				Assert.Equal(DocumentLockMode.NotLocked, Core.DocumentManager.MdiActiveDocument.LockMode());

				// Coverage band: the coverage path instead of the positions.
				ZoomToScale(10000);
				var path = Ui.Drawn<PhotoPositions>().Single();
				Assert.Equal("Polyline", path.Kind);
				// At 1:10000 a single polyline of 11 points is drawn instead of the circles.
				Assert.Equal(11, path.Points.Length);
				// Panned to the other track, still in the coverage band: that track is searched and drawn.
				ZoomToScale(10000, "549050,5665600");
				Assert.Equal(5665600, Ui.Drawn<PhotoPositions>().Single().Points[0].Y, 6);

				// 1:50000 and beyond: nothing, with a message, and the layer is gone.
				ZoomToScale(60000);
				Assert.Equal("Nothing is shown at this scale", Ui.LastMessage());
				Assert.Empty(Ui.Drawn<PhotoPositions>());

				ZoomToScale(1000);
				Ui.Command("OPANOPOS");
				Assert.Equal(11, Ui.Drawn<PhotoPositions>().Count);
				Ui.Command("OPANOPOS");
				Assert.Empty(Ui.Drawn<PhotoPositions>());

				// Started in the coverage band with no handler left from cones or measurements (a
				// fresh drawing, whose handlers OLOGIN takes down), zooming in draws the positions.
				Ui.CloseViewers();
				// QNEW and MAPCSASSIGN go in as one input; the finally closes the new drawing even
				// when an assertion fails.
				Ui.Command("QNEW\nMAPCSASSIGN 32631");
				try
				{
					Ui.Command("OLOGIN");
					Ui.SignIn();
					ZoomToScale(10000);
					Ui.Command("OPANOPOS");
					Assert.Equal("Polyline", Ui.Drawn<PhotoPositions>().Single().Kind);
					ZoomToScale(1000);
					Assert.Equal(11, Ui.Drawn<PhotoPositions>().Count(p => p.Kind == "Circle"));
					// The cones shown with the positions leave one set of handlers on the drawing.
					Assert.Equal(1, Hooks(Core.DocumentManager.MdiActiveDocument));
				}
				finally
				{
					Ui.Command("CLOSE");
				}
			});
		}

		[Fact]
		public void MeasurementsFromTheViewerAreDrawnAndCleared()
		{
			Ui.Run(() =>
			{
				OpenViewer();
				Ui.Measure("point", "549020 5655610 10");
				// A point measurement draws one circle whose centre is the measured point.
				Primitive point = Ui.Drawn<Measurements>().Single();
				Assert.Equal("Circle", point.Kind);
				Assert.Equal(new Point3d(549020, 5655610, 10), point.Points[0]);

				Ui.Measure("line", "549020 5655610 10", "549040 5655612 11");
				Primitive line = Ui.Drawn<Measurements>().Single();
				Assert.Equal("Polyline", line.Kind);
				Assert.Equal(new Point3d(549040, 5655612, 11), line.Points[1]);

				MeasureProperties props = null;
				// Keeps the area measurement's properties so they can be altered and fed back
				// below; it is removed right after so later measurements do not overwrite them.
				OrbitEventHandler<MeasureCompleteEvent> keep = (o, e) => props = e.GetProperties();
				Ui.Client.GetPanorama().MeasureCompleteEvents += keep;
				Ui.Measure("area", "549020 5655610 10", "549040 5655610 10", "549040 5655630 10");
				Ui.Client.GetPanorama().MeasureCompleteEvents -= keep;
				var area = Ui.Drawn<Measurements>();
				Assert.Equal(new[] { "Polygon", "Polyline" }, area.Select(p => p.Kind).OrderBy(k => k));
				// Three measured points plus a repeat of the first close each ring, so index 3
				// equals index 0.
				Assert.All(area, p => Assert.Equal(p.Points[0], p.Points[3]));

				// Properties with no coordinate and a null coordinate list leave nothing to draw.
				props.GetProperties()["coordinates"] = null;
				// With the coordinate list set to null, SetMeasurement finds no geometry and the
				// drawn primitives hold no points.
				Utils.CustomLayers.Measurements.SetMeasurement(props);
				Assert.Equal(Measurements.GeomType.UNKNOWN, Utils.CustomLayers.Measurements.GeometryType);
				Assert.Empty(Ui.Drawn<Measurements>().SelectMany(p => p.Points));

				Ui.Click(Ui.ViewerPanel("1"), "clearButton");
				Assert.Null(Utils.CustomLayers.Measurements);
				Assert.Empty(Ui.Drawn<Measurements>());
			});
		}

		[Fact]
		public void Meas2LayerSavesTheMeasurementOnTheChosenLayer()
		{
			Ui.Run(() =>
			{
				OpenViewer();
				Ui.Click(Ui.ViewerPanel("1"), "clearButton");
				Ui.Command("OMEAS2LAYER");
				Assert.Equal("No measurement available to save as feature.", Ui.LastMessage());

				Ui.Measure("line", "549021 5655611 10", "549041 5655613 11");
				Ui.Messages.Clear();
				// The dialog is answered with a name that is not one of its layers.
				Ui.Modal = Ui.Choose("featuresComboBox", "No such layer", "saveButton");
				Ui.Command("OMEAS2LAYER");
				Assert.Contains("No layer selected, please select a layer from the list.", Ui.Messages);

				// Counted first, since the shared drawing may already hold polylines on Trees from
				// earlier tests.
				int before = Entities<Polyline3d>("POLYLINE", "Trees").Count;
				Ui.Modal = Ui.Choose("featuresComboBox", "Trees", "saveButton");
				Ui.Command("OMEAS2LAYER");
				var lines = Entities<Polyline3d>("POLYLINE", "Trees");
				Assert.Equal(before + 1, lines.Count);
				Assert.Equal(new[] { new Point3d(549021, 5655611, 10), new Point3d(549041, 5655613, 11) }, Vertices(lines.Last()));
				Assert.False(lines.Last().Closed);

				Ui.Measure("area", "549020 5655610 10", "549040 5655610 10", "549040 5655630 10");
				Ui.Modal = Ui.Choose("featuresComboBox", "Buildings", "saveButton");
				Ui.Command("OMEAS2LAYER");
				Polyline3d ring = Entities<Polyline3d>("POLYLINE", "Buildings").Last();
				Assert.True(ring.Closed);
				// The area is stored as a closed polyline of its three points, without repeating
				// the first one.
				Assert.Equal(3, Vertices(ring).Count);

				Ui.Measure("point", "549033 5655609 10");
				Ui.Modal = Ui.Choose("featuresComboBox", "Poles", "saveButton");
				Ui.Command("OMEAS2LAYER");
				// A point measurement becomes a DBPoint at the measured position.
				Assert.Contains(Entities<DBPoint>("POINT", "Poles"), p => p.Position == new Point3d(549033, 5655609, 10));
			});
		}
	}
}
