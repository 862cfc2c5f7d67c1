using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autodesk.AutoCAD.DatabaseServices;
using Orbit.Utils;
using Standin;
using Xunit;
using Core = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace Orbit.Tests
{
	public class OverlayTests
	{
		/// <summary>One entity of each supported kind near photo cam1/0004 (549030,5655600), and three
		/// farther than the distance of 50 (the far hatch first, before any area that is sent).</summary>
		private static readonly string Drawing = string.Join("\n",
			"-LAYER Overlay 5",
			"HATCH 549300,5655900 549310,5655900 549310,5655910 549300,5655910",
			"POINT 549040,5655610,10",
			"INSERT POLE 549020,5655590",
			"LINE 549000,5655620 549060,5655620 ;",
			"PLINE 549010,5655570 549050,5655570 549050,5655580 549010,5655580 C",
			"3DPOLY 549000,5655625,9 549060,5655625,9 549060,5655635,9 C",
			"CIRCLE 549045,5655590 3",
			"HATCH 549070,5655610 549090,5655610 549090,5655630 549070,5655630 L 549075,5655615 549085,5655615 549085,5655625",
			"MPOLYGON 549000,5655640 549020,5655640 549020,5655645",
			"POINT 549200,5655600,10",
			"LINE 549200,5655700 549300,5655700 ;",
			"-LAYER 0 7");

		private static bool drawn;

		private static IReadOnlyDictionary<string, StandinLayer> Layers => Ui.Client.GetStandinLayers();

		/// <summary>Answers the overlay dialog: the layer, the polygon option, then Overlay or Remove.</summary>
		private static Func<Form, bool> Overlay(string layer, bool asPolygons, string button) => form =>
		{
			CheckBox box = form.Controls.Find("cbClosedsAsPolygons", true).OfType<CheckBox>().FirstOrDefault();
			if (box == null) return false;
			box.Checked = asPolygons;
			return Ui.Choose("overlayComboBox", layer, button)(form);
		};

		private static void Prepare()
		{
			MapTests.OpenViewer();
			if (!drawn)
			{
				Ui.Command(Drawing);
				drawn = true;
			}
			if (MyPlugin.l2p == null)
			{
				Ui.Command("OPANOPOS");
				Ui.Command("OPANOPOS");
			}
		}

		/// <summary>Pumps past the dialog's one-second refresh timer.</summary>
		private static void WaitForRefresh()
		{
			DateTime end = DateTime.Now.AddSeconds(2.5);
			while (DateTime.Now < end) { Application.DoEvents(); System.Threading.Thread.Sleep(10); }
			Ui.Settle();
		}

		[Fact]
		public void LayerFeaturesWithinTheDistanceAreSentRemovedAndRefreshedOnEdit()
		{
			Ui.Run(() =>
			{
				Prepare();
				Ui.Modal = Overlay("Overlay", true, "overlayButton");
				Ui.Command("OLAYER2PANO");
				Assert.Equal(2, Layers["Overlay_Point"].FeatureCount);
				Assert.Equal(1, Layers["Overlay_Line"].FeatureCount);
				Assert.Equal(5, Layers["Overlay_Area"].FeatureCount);
				Assert.Equal("EPSG:32631", Layers["Overlay_Area"].Srs[0]);
				Assert.Equal("0.0.255", Layers["Overlay_Point"].Legend.FillColor);
				Assert.Contains("Overlay", Common.orbitLayers);

				// A second layer, kept as it is by the photo change that refreshes every overlay
				// and by the edits on the first layer.
				Ui.Modal = Overlay("Roads", false, "overlayButton");
				Ui.Command("OLAYER2PANO");
				int roads = Layers["Roads_Line"].FeatureCount;
				Ui.Command("OGETPANO 549030,5655600 549030,5655610");
				Assert.Equal(roads, Layers["Roads_Line"].FeatureCount);

				// A point drawn on the overlaid layer is sent after the refresh delay.
				Ui.Command("-LAYER Overlay 5\nPOINT 549035,5655605,10\n-LAYER 0 7");
				WaitForRefresh();
				Assert.Equal(3, Layers["Overlay_Point"].FeatureCount);
				Assert.Equal(roads, Layers["Roads_Line"].FeatureCount);

				// Moved beyond the distance, it is taken away again.
				Ui.Command("MOVE L 100,0");
				WaitForRefresh();
				Assert.Equal(2, Layers["Overlay_Point"].FeatureCount);

				// A measurement saved on it is not: OMEAS2LAYER's appends are skipped.
				Ui.Measure("point", "549036 5655606 10");
				Ui.Modal = Ui.Choose("featuresComboBox", "Overlay", "saveButton");
				Ui.Command("OMEAS2LAYER");
				WaitForRefresh();
				Assert.Equal(2, Layers["Overlay_Point"].FeatureCount);

				Ui.Modal = Overlay("Overlay", true, "removeButton");
				Ui.Command("OLAYER2PANO");
				Assert.DoesNotContain(Layers.Keys, k => k.StartsWith("Overlay_"));
				Assert.DoesNotContain("Overlay", Common.orbitLayers);
				Ui.Modal = Overlay("Roads", false, "removeButton");
				Ui.Command("OLAYER2PANO");

				// Before any OPANOPOS there is no dialog yet: a pick needs none, OLAYER2PANO makes it,
				// and a layer erased earlier leaves the list of layers after it complete.
				Ui.Command("-LAYER Gone 3\n-LAYER After 4\n-LAYER 0 7");
				Database db = Core.DocumentManager.MdiActiveDocument.Database;
				using (Transaction tr = db.TransactionManager.StartTransaction())
				{
					tr.GetObject(((LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForRead))["Gone"], OpenMode.ForWrite).Erase();
					tr.Commit();
				}
				MyPlugin.l2p.Dispose();
				MyPlugin.l2p = null;
				StringWriter errors = new StringWriter();
				TextWriter stderr = Console.Error;
				Console.SetError(errors);
				try { Ui.Command("OGETPANO 549030,5655600 549030,5655610"); }
				finally { Console.SetError(stderr); }
				Assert.Equal("", errors.ToString());
				List<string> listed = null;
				Ui.Modal = form =>
				{
					ComboBox box = form.Controls.Find("overlayComboBox", true).OfType<ComboBox>().FirstOrDefault();
					if (box == null) return false;
					listed = box.Items.Cast<object>().Select(i => i.ToString()).ToList();
					form.DialogResult = DialogResult.Cancel;
					return true;
				};
				Ui.Command("OLAYER2PANO");
				Assert.NotNull(MyPlugin.l2p);
				Assert.Contains("After", listed);
			});
		}

		[Fact]
		public void WellKnownTextOfEachKindParsesAndClosesItsRings()
		{
			Ui.Run(() =>
			{
				Prepare();
				Ui.Modal = Overlay("Overlay", true, "overlayButton");
				Ui.Command("OLAYER2PANO");
				string points = Layers["Overlay_Point"].Wkt[0];
				Assert.StartsWith("MULTIPOINT Z((549040 5655610 10), (549020 5655590 0)", points);
				Assert.Equal("MULTILINESTRING Z((549000 5655620 0,549060 5655620 0))", Layers["Overlay_Line"].Wkt[0]);
				string areas = Layers["Overlay_Area"].Wkt[0];
				Assert.StartsWith("MULTIPOLYGON Z(((549010 5655570 0,549050 5655570 0,549050 5655580 0,549010 5655580 0,549010 5655570 0))", areas);
				// The hatch's outer ring and its hole are both closed.
				Assert.Contains("((549070 5655610 0,549090 5655610 0,549090 5655630 0,549070 5655630 0,549070 5655610 0),(549075 5655615 0,549085 5655615 0,549085 5655625 0,549075 5655615 0))", areas);
				Assert.Contains("((549000 5655640 0,549020 5655640 0,549020 5655645 0,549000 5655640 0))", areas);

				// Without the polygon option, closed polylines and circles are lines.
				Ui.Modal = Overlay("Overlay", false, "overlayButton");
				Ui.Command("OLAYER2PANO");
				Assert.Equal(4, Layers["Overlay_Line"].FeatureCount);
				Assert.Equal(2, Layers["Overlay_Area"].FeatureCount);

				// A hatch of polyline loops, as from polyline boundaries, then an old-style 2D polyline.
				Ui.Command(string.Join("\n", "-LAYER Older 3",
					"HATCH P 549070,5655570 549090,5655570 549090,5655590 549070,5655590 L P 549075,5655575 549085,5655575 549085,5655585",
					"(setvar \"PLINETYPE\" 0)", "PLINE 549010,5655560,4 549050,5655560,4 549050,5655565,4 C", "(setvar \"PLINETYPE\" 2)",
					"-LAYER 0 7"));
				Ui.Modal = Overlay("Older", true, "overlayButton");
				Ui.Command("OLAYER2PANO");
				Assert.Equal("MULTIPOLYGON Z(((549070 5655570 0,549090 5655570 0,549090 5655590 0,549070 5655590 0,549070 5655570 0),"
					+ "(549075 5655575 0,549085 5655575 0,549085 5655585 0,549075 5655575 0)), "
					+ "((549010 5655560 4,549050 5655560 4,549050 5655565 4,549010 5655560 4)))", Layers["Older_Area"].Wkt[0]);
				Ui.Modal = Overlay("Older", true, "removeButton");
				Ui.Command("OLAYER2PANO");
			});
		}
	}
}
